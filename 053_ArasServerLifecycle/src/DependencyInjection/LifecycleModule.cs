/*
 * Registers this library's services with Autofac. CacheLifecycle is scoped per lifetime scope, and
 * the default lifecycle-events action factory is registered as a singleton, both through the
 * customization resolver and directly. Item and SOAP actions are scanned from the assembly that
 * declares PromoteItem, while cache dependencies and action handlers are scanned from this
 * assembly. As a result, each handler class here is picked up without being listed.
 */
using Autofac;
using Aras.Server.Core;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.DependencyInjection;
using Aras.Mediator.Autofac;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;
using Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;

namespace Aras.Server.Lifecycle.DependencyInjection;

internal sealed class LifecycleModule : Module
{
    private readonly ICustomizationResolver _customizationsResolver;

    public LifecycleModule(ICustomizationResolver customizationsResolver)
    {
        _customizationsResolver = customizationsResolver;
    }
        
    protected override void Load(ContainerBuilder builder)
    {
        var assemblyWithActions = typeof(PromoteItem).Assembly;
        var currentAssembly = GetType().Assembly;

        // With InstancePerLifetimeScope, every handler resolved within one scope shares one
        // CacheLifecycle.
        builder
            .RegisterType<CacheLifecycle>()
            .As<ICacheLifecycle>()
            .InstancePerLifetimeScope();

        builder.RegisterCustomizableType<Events.DefaultItemTypeLifecycleEventsActionFactory, IItemTypeLifecycleEventsActionFactory>(_customizationsResolver)
            .SingleInstance();

        builder
            .RegisterType<Events.DefaultItemTypeLifecycleEventsActionFactory>()
            .As<IItemTypeLifecycleEventsActionFactory>()
            .SingleInstance();
            
        // Actions are registered from the abstractions assembly that declares PromoteItem, and
        // their handlers from this one, so adding a handler class here is enough for it to be
        // wired up.
        builder.RegisterItemActions(assemblyWithActions);
        builder.RegisterSoapActions(assemblyWithActions);
        builder.RegisterCacheDependencies(currentAssembly);
        builder.RegisterActionHandlers(currentAssembly);
    }
}
