/*
 * Registers the configurator's services with Autofac: it calls RegisterCacheDependencies for this
 * assembly, registers the scope resolver module and the configurator services with one instance
 * per lifetime scope, and makes every IInternalMethod type in this assembly resolvable as its own
 * type.
 */
using Autofac;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Configurator.DependencyInjection
{
    internal class ConfiguratorServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterCacheDependencies(GetType().Assembly);
            builder.RegisterType<ScopeResolverModule>()
                .As<IScopeResolverModule>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ConfiguratorServicesInternal>()
                .As<IConfiguratorServices>().InstancePerLifetimeScope();
            // The configurator's server methods (cfg_...), which the shipped Methods name.
            builder.RegisterAssemblyTypes(GetType().Assembly).AssignableTo<IInternalMethod>().AsSelf();
        }
    }
}
