/*
 * Maps each type marked with AddOnAttribute to the interface that attribute names, and the base
 * class rejects duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders;

internal sealed class AddOnsProvider : BaseCustomizationsProvider
{
    protected override IEnumerable<(Type customizedInterface, Type implementationType)> GetCustomizationsFrom(
        Assembly assembly)
    {
        // Single throws if one type carries the attribute more than once.
        return from type in assembly.GetTypes()
            where type.GetCustomAttributes<AddOnAttribute>().Any()
            select (type.GetCustomAttributes<AddOnAttribute>().Single().AddOnInterface, type);
    }
}
