/*
 * Maps each type marked with CustomDecoratorAttribute to its CustomizedInterface; Single throws if
 * a type carries the attribute twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders;

internal sealed class CustomDecoratorsProvider : BaseCustomizationsProvider
{
    protected override IEnumerable<(Type customizedInterface, Type implementationType)> GetCustomizationsFrom(
        Assembly assembly)
    {
        return from type in assembly.GetTypes()
            where type.GetCustomAttributes<CustomDecoratorAttribute>().Any()
            select (type.GetCustomAttributes<CustomDecoratorAttribute>().Single().CustomizedInterface, type);
    }
}
