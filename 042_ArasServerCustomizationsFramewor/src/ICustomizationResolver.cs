/*
 * Read side of the resolved customizations. It looks up the implementation for one interface,
 * returns the add-on and action-handler maps, and lists every assembly that was scanned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac
{
    internal interface ICustomizationResolver
    {
        Type GetCustomizationFor(Type interfaceType);
        Type GetCustomizationFor<TCustomizedInterface>();
        IReadOnlyDictionary<Type, Type> GetAddOns();
        IReadOnlyDictionary<Type, Type> GetActionHandlersCustomizations();
        IReadOnlyCollection<Assembly> GetAllAssemblies();
    }
}
