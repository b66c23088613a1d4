/*
 * Registers the access-control cache types with Autofac. All but one are shared within a lifetime
 * scope, so the facade and the policy builder see the same settings object in that scope.
 */
using Autofac;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal static class ContainerBuilderExtensions
    {
        internal static void RegisterAccessControlCacheDependencies(this ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<AccessControlCache>().As<IAccessControlCache>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<AccessControlCacheSettings>().AsSelf().InstancePerLifetimeScope();
            containerBuilder.RegisterType<EnabledCache>().AsSelf().InstancePerLifetimeScope();
            // This type keeps no state, so one instance serves the whole container.
            containerBuilder.RegisterType<DisabledCache>().AsSelf().SingleInstance();
            containerBuilder.RegisterType<Key>().AsSelf().InstancePerLifetimeScope();
            containerBuilder.RegisterType<CacheItemPolicyCore>().AsSelf().InstancePerLifetimeScope();
        }
    }
}
