using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Authentication;
using Aras.Server.Core.DBClasses;
using Aras.Server.Core.DBClasses.SqlModule;
using Aras.Server.Core.SoapActions;
using Aras.Server.ItemAnalysis.Suppressions.Core;
using Aras.Server.CustomizationsFramework.Autofac;
using Autofac;
using Autofac.Features.ResolveAnything;

namespace Aras.Server.Core.DependencyInjection
{
    /// <summary>
    /// Registers the server core: its caches of users, identities, languages, variables, access control
    /// definitions, properties, teams and extended properties, the get engine and the services beside
    /// it, the AML engine's writes, the clock of its identity lists, its SQL function helpers and its internal methods; the login
    /// (logged-on user, identities, logoff, password hash algorithm), the SOAP action dispatcher with
    /// the request validator, the request's system events, vault and derived relationship work, and
    /// the object model's in-process connection. Its access control, identity lists, SOAP actions and
    /// action handlers (the login steps among them) are registered by AccessControlModule.
    /// </summary>
    internal sealed class ArasServerCoreModule : Module
    {
        /// <summary>The customizations the server resolved, for the core types they may replace.</summary>
        private readonly ICustomizationResolver _customizationResolver;

        public ArasServerCoreModule(ICustomizationResolver customizationResolver)
        {
            _customizationResolver = customizationResolver;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // The caches read through the server cache, which keeps the values between requests.
            builder.RegisterType<CachePermissions>().As<ICachePermissions>().InstancePerLifetimeScope();
            builder.RegisterType<CacheInnovatorUser>().As<ICacheInnovatorUser>().InstancePerLifetimeScope();
            builder.RegisterType<CacheIdentity>().As<ICacheIdentity>().InstancePerLifetimeScope();
            builder.RegisterType<CacheI18NHelper>().As<ICacheI18NHelper>().As<ICacheInnovatorVariables>().InstancePerLifetimeScope();
            builder.RegisterType<InnovatorVariables>().As<IInnovatorVariables>();
            builder.RegisterType<CacheItemTypeProperties>().As<ICacheProperties>().InstancePerLifetimeScope();
            builder.RegisterType<CacheTeam>().As<ICacheTeam>().InstancePerLifetimeScope();
            builder.RegisterType<CachePreference>().As<ICachePreference>().InstancePerLifetimeScope();
            builder.RegisterType<CacheXProperties>().As<ICacheXProperties>().InstancePerLifetimeScope();
            builder.RegisterType<XPropertiesInternal>().As<IXProperties>().InstancePerLifetimeScope();

            // The get engine, its SQL checks, and the services the parts read beside it.
            builder.RegisterType<GetItemInternal>().As<IGetItem>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<WhereClauseValidator>().As<IWhereClauseValidator>().SingleInstance();
            builder.RegisterType<VersioningDisciplineFactory>().As<IVersioningDisciplineFactory>().SingleInstance();
            builder.RegisterType<Transformation>().As<ITransformation>().SingleInstance();
            builder.RegisterType<InnovatorClientUriProvider>().As<IInnovatorClientUriProvider>().SingleInstance();
            builder.RegisterType<FileExchangeUtils>().As<IFileExchangeUtils>().InstancePerLifetimeScope();

            // The AML engine's writes (add, create, edit, update, merge, delete, purge, skip, lock,
            // unlock, version), the revision sequences and keyed names they keep.
            builder.RegisterType<ItemActionsInternal>().AsSelf().As<IAddItem>().As<ICreateItemModule>().As<IEditItemModule>().As<IUpdateItem>()
                .As<IDelete>().As<ISkipItemModule>().As<IVersionItem>().InstancePerLifetimeScope();
            builder.RegisterType<RevisionsInternal>().AsSelf().As<IRevisions>().InstancePerLifetimeScope();
            builder.RegisterType<KeyedNameInternal>().AsSelf().As<IKeyedName>().InstancePerLifetimeScope();
            builder.RegisterType<ExportImportInternal>().As<IExportImport>();

            builder.RegisterType<GuidModuleInternal>().As<IGuidModule>().SingleInstance();
            builder.RegisterType<LogonUserInfo>().As<ILogonUserInfo>().InstancePerLifetimeScope();
            builder.RegisterType<AuthenticateInternal>().As<IAuthenticateInternal>();
            builder.RegisterType<DatabaseInitializer>().As<IDatabaseInitializer>();
            builder.RegisterType<IdentityModule>().As<IIdentityModule>();
            builder.RegisterType<LogoffModule>().As<ILogoffModule>();
            builder.RegisterType<PasswordHashAlgorithmProvider>().As<IPasswordHashAlgorithmProvider>().SingleInstance();

            // The registered SOAP and item actions are read once, from the whole container.
            builder.RegisterType<RegisteredActions>().AsSelf().SingleInstance();
            builder.RegisterType<ApplySoapAction>().As<IApplySoapAction>();
            builder.RegisterType<ApplyAmlInternal>().As<IApplyAml>().As<IApplyItem>();
            builder.RegisterType<SoapActionNameTransformer>().As<ISoapActionNameTransformer>().SingleInstance();
            builder.RegisterType<XmlValidatorFactory>().As<IXmlValidatorFactory>();
            builder.Register(context => context.Resolve<IXmlValidatorFactory>().CreateRequestXmlValidator()).As<IRequestXmlValidator>();
            builder.RegisterType<SystemEventProvider>().As<ISystemEventProvider>();
            // The item types' server events, for IServerEvents and the ExecuteOnXxxServerEvent handler.
            builder.RegisterType<ServerEventsInternal>().As<IServerEvents>().AsSelf();
            builder.RegisterType<VaultTransaction>().As<IVaultTransaction>().InstancePerLifetimeScope();
            // The permissions take the AML engine's get and delete when first used (the logon uses
            // neither); resolved from the request's scope then, so they need not be in the server before.
            builder.Register(context => Deferred<IGetItem>(context));
            builder.Register(context => Deferred<IDelete>(context));
            builder.RegisterType<SymmetricAlgorithms>().As<Aras.Common.Cryptography.ISymmetricAlgorithms>().SingleInstance();
            builder.RegisterType<InProcessServerConnection>().As<Aras.IOM.IServerConnection>().InstancePerLifetimeScope();

            builder.RegisterType<SystemClock>().As<ISystemClock>().SingleInstance();
            builder.RegisterType<SqlFunctionHelper>().As<ISqlFunctionHelper>();
            builder.RegisterType<TokenProtectedUnmanagedInternalSqlModule>().AsSelf();
            builder.RegisterType<TokenProtectedManagedInternalSqlModule>().AsSelf();

            // Internal methods are resolved by their type, which the method item's code names; one
            // registered with its own parameters (AttributeDefinitionValidation) keeps that registration.
            builder.RegisterAssemblyTypes(GetType().Assembly)
                .AssignableTo<IInternalMethod>()
                .AsSelf()
                .PreserveExistingDefaults();
            // Those of the other parts are made when first asked for.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(type => typeof(IInternalMethod).IsAssignableFrom(type)));
            builder.RegisterType<InternalMethodsFactory>().As<IInternalMethodsFactory>();
            builder.RegisterType<ApplyMethodImplementation>().As<IApplyMethod>();
            builder.RegisterType<ChangeTrackerInternal>().As<IChangeTracker>().InstancePerLifetimeScope();
            builder.RegisterType<ContextState>().As<IContextState>().InstancePerLifetimeScope();
        }

        private static Lazy<T> Deferred<T>(IComponentContext context)
        {
            var scope = context.Resolve<ILifetimeScope>();
            return new Lazy<T>(() => scope.Resolve<T>());
        }
    }
}
