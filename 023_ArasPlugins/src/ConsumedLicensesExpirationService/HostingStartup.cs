/*
 * Registers the license-expiration hosted service at web host startup, through the assembly-level
 * HostingStartup attribute. Configure finds this assembly's enabled plugin entry in the app
 * configuration and binds its Options section onto a new PluginOptions. That instance is then
 * passed to the registration; with no matching entry, the defaults stay.
 */
using System.Reflection;
using Aras.Plugins.ConsumedLicensesExpirationService.Extensions;
using Aras.Plugins.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

[assembly: HostingStartup(typeof(Aras.Plugins.ConsumedLicensesExpirationService.HostingStartup))]

namespace Aras.Plugins.ConsumedLicensesExpirationService
{
    public class HostingStartup : IHostingStartup
    {
        public void Configure(IWebHostBuilder builder)
        {
            builder.ConfigureServices((hostingContext, services) =>
            {
                var pluginAssembly = typeof(HostingStartup).Assembly;

                IConfiguration pluginConfig = hostingContext.Configuration.GetPluginConfiguration(pluginAssembly);

                var options = new PluginOptions();
                pluginConfig.Bind(options);

                services.AddConsumeLicenseExpirationService(options);
            });
        }
    }
}
