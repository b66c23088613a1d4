using Microsoft.Extensions.DependencyInjection;

namespace Aras.Plugins.ConsumedLicensesExpirationService.Extensions
{
    internal static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Register ConsumedLicensesExpirationBackgroundService as BackgroundService.
        /// </summary>
        /// <param name="services">Service collection.</param>
        /// <param name="options">Releasing license renew monitor settings.</param>
        internal static void AddConsumeLicenseExpirationService(this IServiceCollection services, PluginOptions options)
        {
            // The options instance is passed explicitly because PluginOptions is not registered in
            // the container.
            services.AddHostedService(serviceProvider =>
                ActivatorUtilities
                    .CreateInstance<ConsumedLicensesExpirationBackgroundService>(serviceProvider, options));
        }
    }
}
