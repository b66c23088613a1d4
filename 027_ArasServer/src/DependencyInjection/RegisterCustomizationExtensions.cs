/*
 * Registers whatever the resolver supplies in three steps: add-ons, then custom action handlers
 * not already registered, then customizations of action handlers.
 */
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.CustomizationsFramework.Autofac.DependencyInjection;
using Autofac;

namespace Aras.Server.DependencyInjection;

internal static class RegisterCustomizationExtensions
{
    internal static void RegisterCustomizations(
        this ContainerBuilder containerBuilder,
        ICustomizationResolver customizationResolver)
    {
        containerBuilder.RegisterAddOns(customizationResolver);
        containerBuilder.RegisterCustomActionHandlersIfNotRegistered(customizationResolver);
        containerBuilder.RegisterActionHandlersCustomizations(customizationResolver);
    }
}
