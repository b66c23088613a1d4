/*
 * Registers the access-control services with Autofac: identity lists, caching, permissions,
 * environment attributes and token-protected SQL functions. It then registers SOAP actions and
 * action handlers from this module's own assembly. Services marked InstancePerLifetimeScope share
 * one instance per scope, so the session container holder, the permissions provider and the
 * permissions objects keep their cached state for the life of a scope. The rest get a new instance
 * on each resolution, which is Autofac's default.
 */
namespace Aras.Server.AccessControl.DependencyInjection
{
    using System.Reflection;
    using Aras.Mediator.Autofac;
    using Aras.Server.Core;
    using Aras.Server.Core.AccessControl;
    using Aras.Server.Core.AccessControl.Mandatory;
    using Aras.Server.Core.Application.IdentityList;
    using Aras.Server.Core.DBClasses;
    using Autofac;
    using Module = Autofac.Module;

    internal class AccessControlModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The assembly that holds this module is passed to the cache, SOAP action and action
            // handler registrations, so they draw from the types compiled alongside it.
            var assemblyWithActionHandlers = GetType().Assembly;

            builder.RegisterItemAccessReportDependencies();
            builder.RegisterAccessControlDependencies();
            builder.RegisterIdentityListDependencies();
            builder.RegisterCacheDependencies(assemblyWithActionHandlers);

            builder.RegisterType<EnvironmentAttributeEvaluator>()
                .As<IEnvironmentAttributeEvaluator>();

            builder.RegisterType<EnvironmentAttributeContextController>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<ItemTypePermissionFactory>()
                .As<IItemTypePermissionFactory>();

            builder.RegisterType<ItemTypePermissionController>()
                .As<IItemTypePermissionController>();

            builder.RegisterType<IsAllDependsOnExistQuery>()
                .As<IIsAllDependsOnExistQuery>();

            builder.RegisterType<TokenProtectedFunctions>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<Security.SecurityPermissionsInternal>().As<Core.Abstractions.Internal.ISecurityPermissions>().InstancePerLifetimeScope();
            builder.RegisterType<Security.IdentityIdsSessionContainerHolder>().As<Security.IIdentityIdsContainerHolder>().InstancePerLifetimeScope();
            // Also registered as itself, so code asking for the concrete PermissionsProvider gets
            // the same per-scope instance as code asking for the interface.
            builder.RegisterType<Security.PermissionsProvider>().As<Security.IPermissionsProvider>().AsSelf().InstancePerLifetimeScope();

            builder.RegisterType<PermissionsInternal>().As<Core.Abstractions.Internal.IPermissions>().AsSelf().InstancePerLifetimeScope();

            builder.RegisterSoapActions(assemblyWithActionHandlers);
            builder.RegisterActionHandlers(assemblyWithActionHandlers);
        }
    }
}
