/*
 * Registers the plugin with the web host. The assembly-level HostingStartup attribute makes the
 * host call Configure, which binds PluginOptions to the plugin's configuration and registers the
 * parser, validator and mapper as transient services.
 */
using System.Reflection;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: HostingStartup(typeof(Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper.HostingStartup))]
namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class HostingStartup : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        _ = builder.ConfigureServices((hostingContext, services) =>
        {
            var pluginAssembly = typeof(HostingStartup).Assembly;

            var pluginConfiguration = hostingContext.Configuration.GetPluginConfiguration(pluginAssembly);

            _ = services.Configure<PluginOptions>(pluginConfiguration);

            // The mapper's constructor resolves the parser and validator registered here, together
            // with the bound options.
            _ = services.AddTransient<IWindowsAccountNameParser, WindowsAccountNameParser>();
            _ = services.AddTransient<IDomainUserValidator, DomainUserValidator>();
            _ = services.AddTransient<IExternalUserMapper, WindowsUserByNameClaimMapper>();
        });
    }
}
