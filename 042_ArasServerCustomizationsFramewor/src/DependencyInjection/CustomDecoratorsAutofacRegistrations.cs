/*
 * Extension methods that register a base implementation for a service interface and, when the
 * resolver supplies a customization type for that interface, layer it over the base as an Autofac
 * decorator. The five public overloads differ only in how the base is supplied: a generic type, a
 * runtime Type, either of two factory delegates, or a ready instance. Each one checks the resolver
 * for null first, so nothing is registered on failure. Each returns the base registration builder
 * so callers can chain lifetime or other settings onto it.
 */
using Aras.Server.CustomizationsFramework.Autofac.DependencyInjection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Decorators;
using System;

namespace Aras.Server.CustomizationsFramework.Autofac.DependencyInjection
{
  internal static class CustomDecoratorsAutofacRegistrations
  {
    public static IRegistrationBuilder<TImplementer, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterCustomizableType<TImplementer, TCustomized>(
      this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver)
      where TImplementer : class, TCustomized
    {
      if (customizationResolver == null) {
        throw new ArgumentNullException("customizationResolver");
      }

      var registrationBuilder = containerBuilder
        .RegisterType<TImplementer>()
        .As<TCustomized>();

      RegisterCustomization<TCustomized>(containerBuilder, customizationResolver);

      return registrationBuilder;
    }

    /// <summary>
    /// The builder type is object here because the implementation is known only at run time.
    /// </summary>
    public static IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterCustomizableType<TCustomized>(
      this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver,
      Type implementationType)
    {
      if (customizationResolver == null) {
        throw new ArgumentNullException("customizationResolver");
      }

      var registrationBuilder = containerBuilder
        .RegisterType(implementationType)
        .As<TCustomized>();

      RegisterCustomization<TCustomized>(containerBuilder, customizationResolver);

      return registrationBuilder;
    }

    public static IRegistrationBuilder<TCustomized, SimpleActivatorData, SingleRegistrationStyle> RegisterCustomizable<TCustomized>(
      this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver,
      Func<IComponentContext, System.Collections.Generic.IEnumerable<global::Autofac.Core.Parameter>, TCustomized> @delegate)
    {
      if (customizationResolver == null) {
        throw new ArgumentNullException("customizationResolver");
      }

      // The service type comes from the delegate's return type TCustomized, so no As call is
      // needed.
      var registrationBuilder = containerBuilder
        .Register(@delegate);

      RegisterCustomization<TCustomized>(containerBuilder, customizationResolver);

      return registrationBuilder;
    }

    public static IRegistrationBuilder<TCustomized, SimpleActivatorData, SingleRegistrationStyle> RegisterCustomizable<TCustomized>(
      this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver,
      Func<IComponentContext, TCustomized> @delegate)
    {
      if (customizationResolver == null) {
        throw new ArgumentNullException("customizationResolver");
      }

      var registrationBuilder = containerBuilder
        .Register(@delegate);

      RegisterCustomization<TCustomized>(containerBuilder, customizationResolver);

      return registrationBuilder;
    }

    public static IRegistrationBuilder<TInstance, SimpleActivatorData, SingleRegistrationStyle> RegisterCustomizableInstance<TInstance, TCustomized>(
      this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver,
      TInstance instance)
      where TInstance : class, TCustomized
    {
      if (customizationResolver == null) {
        throw new ArgumentNullException("customizationResolver");
      }

      var registrationBuilder = containerBuilder
        .RegisterInstance(instance)
        .As<TCustomized>();

      RegisterCustomization<TCustomized>(containerBuilder, customizationResolver);

      return registrationBuilder;
    }

    private static void RegisterCustomization<TCustomized>(
      ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver)
    {
      // Looked up by the exact TCustomized type, so a customization keyed by a base or derived
      // interface is not found here. Null means no customization exists, which leaves only the
      // base registration.
      var customizationType = customizationResolver.GetCustomizationFor<TCustomized>();

      if (customizationType == null) {
        return;
      }

      // Autofac builds the customization type with the inner TCustomized instance supplied to it,
      // so the customization receives the base implementation to wrap.
      containerBuilder.RegisterDecorator(customizationType, typeof(TCustomized));
    }
  }
}
