using Aras.Server.Core.DBClasses;
using Aras.Server.Core.DBClasses.SqlModule;
using Aras.Server.CustomizationsFramework.Autofac;
using Autofac;

namespace Aras.Server.Core.DependencyInjection
{
    /// <summary>
    /// Registers the server core: its caches of users and access control definitions, the clock of
    /// its identity lists, its SQL function helpers and its internal methods. Its access control, identity lists, SOAP actions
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

            builder.RegisterType<SystemClock>().As<ISystemClock>().SingleInstance();
            builder.RegisterType<SqlFunctionHelper>().As<ISqlFunctionHelper>();
            builder.RegisterType<TokenProtectedUnmanagedInternalSqlModule>().AsSelf();
            builder.RegisterType<TokenProtectedManagedInternalSqlModule>().AsSelf();
            builder.RegisterType<GuidModuleInternal>().As<Abstractions.Internal.IGuidModule>();

            // Internal methods are resolved by their type, which the method item's code names; one
            // registered with its own parameters (AttributeDefinitionValidation) keeps that registration.
            builder.RegisterAssemblyTypes(GetType().Assembly)
                .AssignableTo<IInternalMethod>()
                .AsSelf()
                .PreserveExistingDefaults();
        }
    }
}
