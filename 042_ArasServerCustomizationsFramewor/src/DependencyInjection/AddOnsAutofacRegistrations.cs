/*
 * Registers each add-on pair from the resolver as an Autofac component, with its lifetime taken
 * from the implementation's AddOn attribute. An implementation type that lacks that attribute
 * makes SetAddOnLifeTime throw ArgumentException.
 */
using Aras.Mediator.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.Mediator;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Core.Registration;
using System;

namespace Aras.Server.CustomizationsFramework.Autofac.DependencyInjection
{
  internal class AddOnAlreadyRegisteredException : Exception
  {
    internal AddOnAlreadyRegisteredException(string message) : base(message)
    {
    }
  }

  internal static class AddOnsAutofacRegistrations
  {
    public static void RegisterAddOns(this ContainerBuilder containerBuilder, ICustomizationResolver customizationResolver)
    {
      var addOns = customizationResolver.GetAddOns();
      foreach (var (interfaceType, implementationType) in addOns)
      {
        RegisterAddOn(containerBuilder, implementationType, interfaceType);
      }
    }

    private static void RegisterAddOn(ContainerBuilder containerBuilder, Type implementationType, Type interfaceType)
    {
      containerBuilder.RegisterType(implementationType)
        .As(interfaceType)
        .OnlyIf((IComponentRegistryBuilder registryBuilder) =>
        {
          if (registryBuilder.IsRegistered(new TypedService(interfaceType)))
          {
            throw new AddOnAlreadyRegisteredException($"Cannot register add-on implementation type '{implementationType.Name}', because service '{interfaceType.Name}' already registered in DI container."); 
          }

          return true;
        })
        .SetAddOnLifeTime(implementationType);
    }
  }
}
