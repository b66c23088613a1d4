/*
 * Registers the identity-list handlers and containers with Autofac so they can be resolved by
 * concrete type or by interface. The chain starts at IdentityListDbContainer, which depends on
 * Process.Query, ClearExpired.Command and ConvertListToValid.Query. Process.Query in turn pulls in
 * the ID generator, the cacheable-info lookup and the refresh command, and these reach TryUpdate,
 * CreateIfNotExists and Get. The method must run on the ContainerBuilder before the container is
 * built, because each handler's constructor arguments are resolved from registrations like these.
 */
using Aras.Server.Core;
using Autofac;
using Aras.Server.Core.Application.IdentityList;
using Aras.Server.Core.Application.IdentityList.CreateIfNotExists;
using Aras.Server.Core.Application.IdentityList.Configuration;
using Aras.Server.Core.Application.IdentityList.Get;
using Aras.Server.Core.Application.IdentityList.Id.ConvertListToValid;
using Aras.Server.Core.Application.IdentityList.Id.Generate;
using Aras.Server.Core.Application.IdentityList.InfoCacheable.Generate;
using Aras.Server.Core.Application.IdentityList.InfoCacheable.Get;
using Aras.Server.Core.Application.IdentityList.LastActivityTime.TryUpdate;
using Aras.Server.Core.Application.IdentityList.LastActivityTime.Refresh;
using Aras.Server.Core.Application.IdentityList.LastActivityTime.IsNowTimeToUpdate;
using Aras.Server.Core.Application.IdentityList.ClearExpiredRecords;
using Aras.Server.Core.Application.IdentityList.ClearExpired;
using Aras.Server.Core.Application.IdentityList.Process;

namespace Aras.Server.Core.Application.IdentityList
{
    internal static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Extension on ContainerBuilder. Calling it twice adds every registration again, and for a
        /// service registered more than once Autofac hands out the last registration by default.
        /// </summary>
        public static void RegisterIdentityListDependencies(this Autofac.ContainerBuilder containerBuilder)
        {
            // There is one GetConfigurationQuery per lifetime scope, so all IsNowTimeToUpdate
            // queries resolved in the same scope share a single instance.
            containerBuilder
                .RegisterType<GetConfigurationQuery>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // From here on, the command, query and validator types are InstancePerDependency.
            // Every constructor that asks for one receives its own new instance, so instance
            // fields are never shared between two consumers.
            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.CreateIfNotExists.Command>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Get.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Get.Validate>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.LastActivityTime.Refresh.Command>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.LastActivityTime.Refresh.Validate>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.LastActivityTime.IsNowTimeToUpdate.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Application.IdentityList.LastActivityTime.TryUpdate.Command>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Application.IdentityList.ClearExpiredRecords.DatabaseCommand>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Application.IdentityList.ClearExpiredRecords.Command>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Application.IdentityList.ClearExpired.Command>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Application.IdentityList.ClearExpired.ClearExpiredCache>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.InfoCacheable.Generate.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.InfoCacheable.Get.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Id.ConvertListToValid.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Id.ConvertListToValid.Validate>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Process.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Id.Generate.Query>()
                .AsSelf()
                .InstancePerDependency();

            containerBuilder
                .RegisterType<Server.Core.Application.IdentityList.Id.Generate.Validate>()
                .AsSelf()
                .InstancePerDependency();

            // IdentityListDbContainer keeps CurrentIdentityListId in an instance property, so a
            // per-lifetime-scope registration makes that value last for the length of a scope.
            // This registration serves requests for the concrete class.
            containerBuilder
                .RegisterType<IdentityListDbContainer>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // IIdentitiesContainerFactory is served by IdentitiesContainerFactory, one per
            // lifetime scope.
            containerBuilder
                .RegisterType<Server.Security.IdentitiesContainerFactory>()
                .As<Server.Security.IIdentitiesContainerFactory>()
                .InstancePerLifetimeScope();

            // This is a separate registration of the same class for IIdentityListDbContainer and
            // IGetIdentityListDb. In Autofac each registration keeps its own per-scope instance,
            // so the concrete class and these interfaces resolve to different objects within one
            // scope.
            containerBuilder
                .RegisterType<IdentityListDbContainer>()
                .As<IIdentityListDbContainer>()
                .As<IGetIdentityListDb>()
                .InstancePerLifetimeScope();
        }
    }
}
