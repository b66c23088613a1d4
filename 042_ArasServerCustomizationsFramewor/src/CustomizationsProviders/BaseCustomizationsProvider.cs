/*
 * Template for the providers: a subclass extracts (interface, implementation) pairs from one
 * assembly. GetCustomizations merges the pairs from every given assembly into one dictionary keyed
 * by interface, and returns an empty one when no assemblies are given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders;

internal abstract class BaseCustomizationsProvider : ICustomizationsProvider
{
    protected abstract IEnumerable<(Type customizedInterface, Type implementationType)> GetCustomizationsFrom(
        Assembly assembly);

    public IReadOnlyDictionary<Type, Type> GetCustomizations(IEnumerable<Assembly> assemblies)
    {
        var customizations = new Dictionary<Type, Type>();
        foreach (var assembly in assemblies)
        {
            foreach (var (customizedInterface, implementationType) in GetCustomizationsFrom(assembly))
            {
                // TryAdd fails when the interface is already mapped, whether by an earlier
                // assembly or the same one. A second implementation therefore aborts the whole
                // scan instead of silently replacing the first.
                if (!customizations.TryAdd(customizedInterface, implementationType))
                {
                    throw new MultipleCustomizationsFoundException("Found multiple customizations for the interface " +
                                                                   customizedInterface.FullName +
                                                                   ". More than one customization for the same type is not allowed.");
                }
            }
        }

        return customizations;
    }
}
