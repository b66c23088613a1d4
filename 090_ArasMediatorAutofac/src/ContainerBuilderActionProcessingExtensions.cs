/*
 * Autofac registration extensions for the action mediator. RegisterActionProcessor registers the
 * processor and the terminal handler executor. RegisterActionHandlers and its IfNotRegistered
 * variant scan an assembly by reflection for concrete classes that implement the handler
 * interfaces. Each class is registered once per closed handler interface, with the lifetime chosen
 * by an optional ActionHandlerLifetimeAttribute on the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Core;

namespace Aras.Mediator.Autofac;

public static class ContainerBuilderActionProcessingExtensions
{
    /// <summary>
    /// These open generic handler definitions are what the assembly scan matches against; a new
    /// array is created on each call.
    /// </summary>
    private static Type[] GetActionHandlersTypes() => new[]
    {
        typeof(IActionHandler<>),
        typeof(IActionHandler<,>),
        typeof(IActionHandlerAsync<>),
        typeof(IActionHandlerAsync<,>)
    };

    public static IActionProcessorRegistrationBuilder RegisterActionProcessor(this ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterType<ActionProcessor>().As<IActionProcessor>();
        // Both registrations use Autofac's default per-dependency lifetime, and the returned
        // builder lets more executors be added to the same container builder.
        containerBuilder.RegisterType<ActionHandlerExecutor>().As<IActionExecutor>();
        return new ActionProcessorRegistrationBuilder(containerBuilder);
    }

    public static void RegisterActionHandlers(this ContainerBuilder containerBuilder, Assembly assembly)
    {
        RegisterHandlers(containerBuilder, assembly, GetActionHandlersTypes());
    }

    public static void RegisterActionHandlersIfNotRegistered(this ContainerBuilder containerBuilder, Assembly assembly)
    {
        RegisterHandlersIfNotRegistered(containerBuilder, assembly, GetActionHandlersTypes());
    }

    private static void RegisterHandlers(ContainerBuilder containerBuilder,
        Assembly assembly,
        Type[] types)
    {
        // The query is lazy, so assembly types are loaded and matched only as the foreach
        // enumerates it.
        var implementationsAndInterfaces = GetAllTypesImplementingOpenGenericType(types, assembly);
        foreach (var (interfaceType, implementationType) in implementationsAndInterfaces)
        {
            RegisterHandlers(containerBuilder, implementationType, interfaceType);
        }
    }

    private static void RegisterHandlersIfNotRegistered(ContainerBuilder containerBuilder,
        Assembly assembly,
        Type[] types)
    {
        var implementationsAndInterfaces = GetAllTypesImplementingOpenGenericType(types, assembly);
        foreach (var (interfaceType, implementationType) in implementationsAndInterfaces)
        {
            RegisterHandlersIfNotRegistered(containerBuilder, implementationType, interfaceType);
        }
    }

    private static void RegisterHandlers(ContainerBuilder serviceCollection,
        Type implementationType,
        Type interfaceType)
    {
        // This registration is unconditional, so calling RegisterActionHandlers twice for one
        // assembly registers each handler twice, and Autofac resolves the last registration for a
        // single service.
        serviceCollection
            .RegisterType(implementationType)
            .As(interfaceType)
            .SetActionHandlersLifeTime(implementationType);
    }

    private static void RegisterHandlersIfNotRegistered(ContainerBuilder serviceCollection,
        Type implementationType,
        Type interfaceType)
    {
        serviceCollection.RegisterType(implementationType)
            .As(interfaceType)
            .OnlyIf(registryBuilder => !registryBuilder.IsRegistered(new TypedService(interfaceType)))
            .SetActionHandlersLifeTime(implementationType);
    }

    private static IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle>
        SetActionHandlersLifeTime(
            this IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle>
                registrationBuilder,
            Type type)
    {
        // A class without the attribute gets PerActionCall; because the attribute is declared with
        // Inherited = false, a base class's attribute is not found here.
        var lifetime = type.GetCustomAttribute<ActionHandlerLifetimeAttribute>()?.Lifetime ??
                       ActionHandlerLifetime.PerActionCall;

        // Example: a Scoped attribute maps to InstancePerLifetimeScope, giving one instance per
        // Autofac lifetime scope, while a value cast outside 0 to 2 throws NotSupportedException
        // at registration.
        return lifetime switch
        {
            ActionHandlerLifetime.PerActionCall => registrationBuilder.InstancePerDependency(),
            ActionHandlerLifetime.Scoped => registrationBuilder.InstancePerLifetimeScope(),
            ActionHandlerLifetime.Singleton => registrationBuilder.SingleInstance(),
            _ => throw new NotSupportedException($"Action handler lifetime {lifetime} is not supported")
        };
    }

    /// <summary>
    /// Each pair lists the interface first, matching the deconstruction order in both scanning
    /// loops.
    /// </summary>
    private static IEnumerable<(Type interfaceType, Type implementationType)> GetAllTypesImplementingOpenGenericType(
        Type[] openGenericTypes,
        Assembly assembly)
    {
        // Yields one pair per implemented handler interface, so a class handling two action types
        // is registered twice, once per closed interface. Only closed generic interfaces match,
        // because GetGenericTypeDefinition is compared against the open definitions. Abstract and
        // open generic classes in the assembly are skipped. GetTypes throws
        // ReflectionTypeLoadException if any type in the assembly cannot be loaded.
        return assembly
            .GetTypes()
            .Where(implementationType => !implementationType.IsAbstract && !implementationType.IsGenericTypeDefinition)
            .SelectMany(implementationType => implementationType.GetInterfaces(),
                (implementationType, interfaceType) => new { interfaceType, implementationType })
            .Where(tpl => tpl.interfaceType.IsGenericType &&
                          openGenericTypes.Any(t => t.IsAssignableFrom(tpl.interfaceType.GetGenericTypeDefinition())))
            .Select(tpl => (interfaceType: tpl.interfaceType, implementationType: tpl.implementationType));
    }
}
