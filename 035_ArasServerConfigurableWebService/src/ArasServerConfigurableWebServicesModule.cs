/*
 * Wires the configurable web services module into an Autofac container by mapping each service
 * interface to its implementation and choosing how long each instance lives. Request processors
 * are keyed by the closed generic ICwsRequestProcessor<TContext>, so a consumer that asks for a
 * given context type gets the one processor built for that context. Context creators are
 * registered as their own concrete types and resolved directly. Entries with no lifetime call get
 * Autofac's default of a new instance per resolve. SingleInstance entries are shared by every
 * resolve, and InstancePerLifetimeScope entries are shared within one scope. Action handlers come
 * from an assembly scan at the end.
 */
using Aras.Mediator.Autofac;
using Autofac;

namespace Aras.Server.ConfigurableWebServices;

internal class ArasServerConfigurableWebServicesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Each processor below is registered under a different closed generic interface, so the
        // context types never collide. A second registration for the same TContext would replace
        // this one, because Autofac resolves the last registration made.
        builder.RegisterType<SchemaDefinitionLoader>()
            .As<ISchemaDefinitionLoader>();

        builder.RegisterType<Services.RequestProcessing.CwsRequestProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsProcessingContext>>();
        builder.RegisterType<Services.RequestProcessing.CwsVaultRequestProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsVaultProcessingContext>>();
        builder.RegisterType<Services.RequestProcessing.CwsBatchRequestProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsBatchProcessingContext>>();
        builder.RegisterType<Services.RequestProcessing.CwsMetadataRequestProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsMetadataProcessingContext>>();
        builder.RegisterType<Services.RequestProcessing.CwsServiceDocumentRequestProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsServiceDocumentProcessingContext>>();
        builder.RegisterType<Services.RequestProcessing.CwsFileUploadTokenProcessor>()
            .As<Services.RequestProcessing.ICwsRequestProcessor<Models.ProcessingContexts.CwsFileUploadTokenContext>>();

        // Creators are registered as themselves, not behind an interface, so consumers must depend
        // on the concrete creator type. InstancePerDependency gives every consumer its own
        // creator.
        builder.RegisterType<Services.ContextCreators.CwsProcessingContextCreator>()
            .InstancePerDependency();
        builder.RegisterType<Services.ContextCreators.CwsBatchProcessingContextCreator>()
            .InstancePerDependency();
        // The open generic creator is closed here over the vault context only, so only that closed
        // type can be resolved.
        builder.RegisterType<Services.ContextCreators.CwsODataUriProcessingContextCreator<Models.ProcessingContexts.CwsVaultProcessingContext>>()
            .InstancePerDependency();
        // The metadata and service document contexts reuse the base creator directly, with no
        // subclass of their own.
        builder.RegisterType<Services.ContextCreators.CwsProcessingContextCreatorBase<Models.ProcessingContexts.CwsMetadataProcessingContext>>()
            .InstancePerDependency();
        builder.RegisterType<Services.ContextCreators.CwsProcessingContextCreatorBase<Models.ProcessingContexts.CwsServiceDocumentProcessingContext>>()
            .InstancePerDependency();
        builder.RegisterType<Services.ContextCreators.CwsFileUploadTokenContexCreator>()
            .InstancePerDependency();

        // The serializer and the model builder are single instances, so any state they hold is
        // shared by every request in the container.
        builder.RegisterType<EdmModelSerializer>().As<IEdmModelSerializer>()
            .SingleInstance();
        builder.RegisterType<EdmModelBuilder>().As<IEdmModelBuilder>()
            .SingleInstance();
        builder.RegisterType<ODataQueryParser>().As<IODataQueryParser>();
        builder.RegisterType<CwsQueryMapper>().As<ICwsQueryMapper>();
        // The validator and the rules provider are created once per lifetime scope, so all
        // components resolved in the same scope see the same instance.
        builder.RegisterType<CwsRequestValidator>()
            .As<ICwsRequestValidator>().InstancePerLifetimeScope();
        builder.RegisterType<CwsODataRulesProvider>()
            .As<ICwsODataRulesProvider>().InstancePerLifetimeScope();

        builder.RegisterType<CwsSysPropertiesRequestExecutor>().As<ICwsSysPropertiesRequestExecutor>();
        builder.RegisterType<CwsRequestExecutor>().As<ICwsRequestExecutor>();
        builder.RegisterType<AmlPreprocessor>().As<IAmlPreprocessor>();
        builder.RegisterType<AmlRequestBuilder>().As<IAmlRequestBuilder>();
        builder.RegisterType<NotImplementedFunctionsHandler>().As<INotImplementedFunctionsHandler>();
        builder.RegisterType<CwsExpandPreprocessor>().As<ICwsExpandPreprocessor>();
        builder.RegisterType<JsonResponseBuilder>().As<IJsonResponseBuilder>();
        builder.RegisterType<ActionResponseBuilder>().As<IActionResponseBuilder>();
        builder.RegisterType<OdataResponsePostprocessor>().As<IOdataResponsePostprocessor>();
        builder.RegisterType<MetadataPostProcessor>().As<IMetadataPostProcessor>();
        builder.RegisterType<JsonRequestPreprocessor>().As<IJsonRequestPreprocessor>();
        builder.RegisterType<CwsVaultOperations>().As<ICwsVaultOperations>();
        builder.RegisterType<VaultUtils>().As<IVaultUtils>();
        // The vault operations reach the vault as the request's user (IOM.ServerExtensions' impersonation).
        builder.RegisterType<Aras.Server.OAuth.RequestSenderFactory>().As<Aras.Server.OAuth.IRequestSenderFactory>();
        builder.RegisterType<Aras.IOM.ServerExtensions.AuthenticatorFactory>().As<Aras.IOM.ServerExtensions.IAuthenticatorFactory>();
        builder.RegisterType<ApiKeyUserAmlCreator>().As<IApiKeyUserAmlCreator>();
        builder.RegisterType<UserPasswordGenerator>().As<IUserPasswordGenerator>();
        builder.RegisterType<ApikeySessionStorage>().As<IApikeySessionStorage>();
        builder.RegisterType<Aras.ConfigurableWebServices.Authentication.ApiKeySourceHeadersScanner>()
            .As<Aras.ConfigurableWebServices.Authentication.IApiKeySourceHeadersScanner>().SingleInstance();
        // MetricContainer is registered as itself and as a singleton, so every resolve gets the
        // same metric instruments.
        builder.RegisterType<Diagnostics.MetricContainer>().SingleInstance();

        // GetType().Assembly is the assembly of this module's runtime type, so handlers are taken
        // from there.
        builder.RegisterActionHandlers(GetType().Assembly);
    }
}
