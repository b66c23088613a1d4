using System.Reflection;
using Aras.OAuth.Server.Infrastructure;
using Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: HostingStartup(typeof(HostingStartup))]
namespace Aras.OAuth.Server.Plugins.ExternalUserByServerMethodMapper
{
    // This class name can be any name that you want, the only thing that matters
    // is it must implement the IHostingStartup interface.
    class HostingStartup : IHostingStartup
    {
        public void Configure(IWebHostBuilder builder)
        {
            // Registration is deferred to a callback so the host configuration is available when
            // services are added.
            builder.ConfigureServices(ConfigureServices);
        }

        private static void ConfigureServices(WebHostBuilderContext hostingContext, IServiceCollection services)
        {
            // Gets the plugin configuration and including the optional section in OAuthServer.Settings.config file.
            Assembly thisAssembly = typeof(HostingStartup).Assembly;
            // Sections are looked up by this assembly, so renaming or moving the plugin assembly
            // changes which settings it receives.
            IConfiguration pluginConfiguration = hostingContext.Configuration.GetPluginConfiguration(thisAssembly);
            // Binding through Configure lets IOptionsMonitor pick up later edits to the settings
            // without restarting the host.
            services.Configure<PluginOptions>(pluginConfiguration);

            // This plugin implements the IExternalUserMapper interface. The IExternalUserMapper  plugins are
            // added as transient services and consumed by the external user mapping service.
            services.AddTransient<IExternalUserMapper, ExternalUserByServerMethodMapper>();
        }
    }
}
