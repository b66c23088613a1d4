using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Core.DBClasses.SqlModule;
using Aras.Server.CustomizationsFramework.Autofac;
using Autofac;

namespace Aras.Server.Core.DependencyInjection
{
    /// <summary>
    /// Registers the server core: its caches (users, access control definitions, properties,
    /// languages, teams, variables, extended properties), the get engine, the clock of its identity
    /// lists, its SQL function helpers and its internal methods. Its access control, identity lists, SOAP actions
    /// and action handlers are registered by AccessControlModule.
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
            builder.RegisterType<CacheItemTypeProperties>().As<ICacheProperties>().InstancePerLifetimeScope();
            builder.RegisterType<CacheI18NHelper>().As<ICacheI18NHelper>().InstancePerLifetimeScope();
            builder.RegisterType<CacheTeam>().As<ICacheTeam>().InstancePerLifetimeScope();
            builder.RegisterType<CacheInnovatorVariables>().As<ICacheInnovatorVariables>().As<IInnovatorVariables>().InstancePerLifetimeScope();
            builder.RegisterType<CacheXProperties>().As<ICacheXProperties>().InstancePerLifetimeScope();
            builder.RegisterType<XPropertiesInternal>().As<IXProperties>().InstancePerLifetimeScope();

            // The get engine, its SQL checks and the ids it and the other parts make.
            builder.RegisterType<GetItemInternal>().As<IGetItem>().InstancePerLifetimeScope();
            builder.RegisterType<WhereClauseValidator>().As<IWhereClauseValidator>().SingleInstance();
            builder.RegisterType<GuidModuleInternal>().As<IGuidModule>().SingleInstance();

            // The services the parts read beside the engine.
            builder.RegisterType<VersioningDisciplineFactory>().As<IVersioningDisciplineFactory>().SingleInstance();
            builder.RegisterType<Transformation>().As<ITransformation>().SingleInstance();
            builder.RegisterType<InnovatorClientUriProvider>().As<IInnovatorClientUriProvider>().SingleInstance();
            builder.RegisterType<SymmetricAlgorithms>().As<Aras.Common.Cryptography.ISymmetricAlgorithms>().SingleInstance();
            builder.RegisterType<FileExchangeUtils>().As<IFileExchangeUtils>().InstancePerLifetimeScope();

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
        }
    }
}
