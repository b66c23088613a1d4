/*
 * Abstraction for creating the add-on, action-handler and custom-decorator providers without
 * constructing them directly.
 */
namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders.Factory
{
    internal interface ICustomizationsProviderFactory
    {
        ICustomizationsProvider CreateAddOnsProvider();
        ICustomizationsProvider CreateActionHandlersCustomizationsProvider();
        ICustomizationsProvider CreateCustomDecoratorsProvider();
    }
}
