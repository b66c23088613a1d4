/*
 * Hands every loaded assembly, add-ons-only first, to the mediator library's
 * RegisterActionHandlersIfNotRegistered so that their action handlers are added to the Autofac
 * builder.
 */
using Aras.Mediator.Autofac;
using Autofac;

namespace Aras.Server.CustomizationsFramework.Autofac.DependencyInjection
{
  internal static class ActionHandlersAutofacRegistrations
  {
    public static void RegisterCustomActionHandlersIfNotRegistered(this ContainerBuilder containerBuilder, ICustomizationResolver customizationResolver)
    {
      foreach (var assembly in customizationResolver.GetAllAssemblies())
      {
        containerBuilder.RegisterActionHandlersIfNotRegistered(assembly);
      }
    }
  }
}
