/*
 * Returns a new instance of one of the three customization providers on each call. None of the
 * providers holds any fields, so instances need not be cached or shared.
 */
namespace Aras.Server.CustomizationsFramework.Autofac.CustomizationsProviders.Factory
{
    internal sealed class CustomizationsProviderFactory : ICustomizationsProviderFactory
    {
        public ICustomizationsProvider CreateActionHandlersCustomizationsProvider()
        {
            return new ActionHandlersCustomizationsProvider();
        }

        public ICustomizationsProvider CreateAddOnsProvider()
        {
            return new AddOnsProvider();
        }

        public ICustomizationsProvider CreateCustomDecoratorsProvider()
        {
            return new CustomDecoratorsProvider();
        }
    }
}
