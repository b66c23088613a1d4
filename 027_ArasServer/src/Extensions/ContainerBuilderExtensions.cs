/*
 * Builds the server's complete container registrations by adding each feature module in a fixed
 * sequence and then the customizations found by the resolver. The same resolver also reaches the
 * core and lifecycle modules, so all three see one set of customizations. The builder is returned
 * so calls can be chained.
 */
using Aras.Server.Core;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.DataSynchronizationServices.DependencyInjection;
using Aras.Server.DependencyInjection;
using Aras.Server.EffectivityServices;
using Aras.Server.EnterpriseSearch.DependencyInjection;
using Aras.Server.InBasket.DependencyInjection;
using Aras.Server.Jobs;
using Aras.Server.Localization.DependencyInjection;
using Aras.Server.MethodEvaluation.DependencyInjection;
using Aras.Server.Replication.DependencyInjection;
using Aras.Server.SsrsReport.DependencyInjection;
using Aras.Server.Vault.DependencyInjection;
using Autofac;

namespace Aras.Server.Extensions;

internal static class ContainerBuilderExtensions
{
    /// <summary>
    /// Adds registrations and returns the builder it was given; building the container is left to
    /// the caller.
    /// </summary>
    internal static ContainerBuilder RegisterArasServerCoreModules(
        this ContainerBuilder builder,
        ICustomizationResolver customizationResolver)
    {
        // The server's own module comes first; modules added later can replace its registrations
        // of the same service, because Autofac resolves the last registration by default.
        builder.RegisterModule(new ArasServerModule());
        builder.RegisterModule(new QueryBuilder.DependencyInjection.QueryBuilderModule());
        builder.RegisterModule(new DerivedRelationships.DependencyInjection.DerivedRelationshipsModule());
        builder.RegisterModule(new Database.DependencyInjection.DatabaseModule());
        builder.RegisterModule(new MetadataCacheModule());
        // One of the two modules that take the resolver as a constructor argument.
        builder.RegisterModule(new Core.DependencyInjection.ArasServerCoreModule(customizationResolver));
        builder.RegisterModule(new ArasServerSsrsReportModule());
        builder.RegisterModule(new Workflow.DependencyInjection.WorkflowModule());
        builder.RegisterModule(new WhereUsed.DependencyInjection.WhereUsedModule());
        builder.RegisterModule(new Lifecycle.DependencyInjection.LifecycleModule(customizationResolver));
        builder.RegisterModule(new Lorrelin.DependencyInjection.LorrelinModule());
        builder.RegisterModule(new ArasServerReplicationModule());
        builder.RegisterModule(new OData.DependencyInjection.ODataModule());
        builder.RegisterModule(new InBasketModule());
        builder.RegisterModule(new MethodInvocationModule());
        builder.RegisterModule(new Mailing.DependencyInjection.MailingModule());
        builder.RegisterModule(new Configurator.DependencyInjection.ConfiguratorServicesModule());
        builder.RegisterModule(new Client.ServerClientModule());
        builder.RegisterModule(new ArasJobsModule());
        builder.RegisterModule(new ConflictDetection.DependencyInjection.ConflictDetectionModule());
        builder.RegisterModule(new Sequence.DependencyInjection.SequenceModule());
        builder.RegisterModule(new DataSynchronizationServicesModule());
        builder.RegisterModule(new VaultModule());
        builder.RegisterModule(new LocalizationModule());
        builder.RegisterModule(new ConfigurableWebServices.ArasServerConfigurableWebServicesModule());
        builder.RegisterModule(new ArasServerEnterpriseSearchModule());
        builder.RegisterModule(new Conversion.DependencyInjection.ConversionModule());
        builder.RegisterModule(new AccessControl.DependencyInjection.AccessControlModule());
        builder.RegisterModule(new EffectiviyServicesModule());

        // Customizations come after every module. Where one registers a service a module already
        // registered, it becomes the default under Autofac's last-registration-wins rule.
        builder.RegisterCustomizations(customizationResolver);

        return builder;
    }
}
