/*
 * Connects action handler customizations to the mediator. WithHandlerCustomizations adds
 * ActionHandlerCustomizationExecutor to an action processor's pipeline, and
 * RegisterActionHandlersCustomizations registers each pair from the resolver so the executor's
 * TryResolve calls can find them.
 */
using System;
using Aras.Mediator.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.Mediator;
using Autofac;

namespace Aras.Server.CustomizationsFramework.Autofac.DependencyInjection
{
  internal static class MediatorActionsAutofacRegistrations
  {
    public static IActionProcessorRegistrationBuilder
      WithHandlerCustomizations(this IActionProcessorRegistrationBuilder actionProcessorRegistrationBuilder)
    {
      return actionProcessorRegistrationBuilder.WithExecutor<ActionHandlerCustomizationExecutor>();
    }

    internal static void RegisterActionHandlersCustomizations(this ContainerBuilder containerBuilder,
      ICustomizationResolver customizationResolver)
    {
      var actionHandlersCustomizations = customizationResolver.GetActionHandlersCustomizations();
      foreach (var (interfaceType, implementationType) in actionHandlersCustomizations)
      {
        RegisterHandlers(containerBuilder, implementationType, interfaceType);
      }
    }

    private static void RegisterHandlers(ContainerBuilder containerBuilder, Type implementationType, Type interfaceType)
    {
      // InstancePerDependency gives each resolve a new instance, so a customization keeps no state
      // between actions.
      containerBuilder.RegisterType(implementationType).As(interfaceType).InstancePerDependency();
    }
  }
}
