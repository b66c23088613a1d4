/*
 * Contract for turning a set of assemblies into a map from each customized interface to its
 * implementation type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders
{
    internal interface ICustomizationsProvider
    {
        IReadOnlyDictionary<Type, Type> GetCustomizations(IEnumerable<Assembly> assemblies);
    }
}
