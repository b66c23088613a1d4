/*
 * Finds the concrete classes in one assembly that implement any of the four action-handler
 * customization interfaces (sync or async, with one or two type arguments). Each closed interface
 * is paired with its class, and the base class merges these pairs across assemblies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Aras.Mediator.Customization;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders;

internal sealed class ActionHandlersCustomizationsProvider : BaseCustomizationsProvider
{
    protected override IEnumerable<(Type customizedInterface, Type implementationType)> GetCustomizationsFrom(Assembly assembly)
    {
        return GetAllTypesImplementingOpenGenericType([
            typeof(IActionHandlerCustomization<>),
            typeof(IActionHandlerCustomization<,>),
            typeof(IActionHandlerCustomizationAsync<>),
            typeof(IActionHandlerCustomizationAsync<,>)
        ], assembly);
    }

    /// <summary>
    /// A class implementing several matching closed interfaces yields one pair for each of them.
    /// IsGenericType is checked first because GetGenericTypeDefinition throws on a non-generic
    /// interface. Abstract classes and open generic definitions are skipped because they cannot be
    /// instantiated.
    /// </summary>
    private static IEnumerable<(Type, Type)> GetAllTypesImplementingOpenGenericType(Type[] openGenericTypes,
        Assembly assembly) =>
        from implementationType in assembly.GetTypes()
        where !implementationType.IsAbstract && !implementationType.IsGenericTypeDefinition
        from interfaceType in implementationType.GetInterfaces()
        let tpl = (interfaceType, implementationType)
        where tpl.interfaceType.IsGenericType && openGenericTypes.Any(t => t.IsAssignableFrom(tpl.interfaceType.GetGenericTypeDefinition()))
        select (tpl.interfaceType, tpl.implementationType);
}
