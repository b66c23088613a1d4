using System;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Core;

namespace Aras.Server.CustomizationsFramework.Autofac.DependencyInjection
{
  internal static class RegistrationBuilderExtensions
  {
    /// <summary>
    /// Maps the AddOn attribute to a lifetime: Scoped is one per lifetime scope, Transient is new
    /// on every resolve, and Singleton is a single instance.
    /// </summary>
    internal static IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle>
      SetAddOnLifeTime(
        this IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle> registrationBuilder,
        Type type)
    {
      var result = GetAddOnLifeTimeFrom(type) switch
      {
        AddOnLifeTime.Scoped => registrationBuilder.InstancePerLifetimeScope(),
        AddOnLifeTime.Transient => registrationBuilder.InstancePerDependency(),
        AddOnLifeTime.Singleton => registrationBuilder.SingleInstance(),
        _ => throw new ArgumentException("Parameter 'type' has invalid AddOnLifeTime value.")
      };
      return result;
    }

    private static AddOnLifeTime? GetAddOnLifeTimeFrom(MemberInfo type)
    {
      return type.GetCustomAttribute<AddOnAttribute>()?.AddOnLifeTime;
    }
  }
}
