/*
 * Registers a Windows remote sign-in scheme and a startup filter while the host builds its
 * services. Options bound from the configuration returned for this plugin's assembly give both the
 * scheme name and the value the query-rewriting middleware writes, so authorize requests asking
 * for "Windows" reach the scheme registered here.
 */
using System.Reflection;
using System.Runtime.Versioning;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: HostingStartup(typeof(Aras.OAuth.Server.Plugins.WindowsAuthentication.HostingStartup))]
namespace Aras.OAuth.Server.Plugins.WindowsAuthentication;

[SupportedOSPlatform("windows")]
internal class HostingStartup : IHostingStartup
{
    #region IHostingStartup
    public void Configure(IWebHostBuilder builder)
    {
        builder.ConfigureServices((hostingContext, services) =>
        {
            Assembly pluginAssembly = typeof(HostingStartup).Assembly;
            IConfiguration pluginConfig = hostingContext.Configuration.GetPluginConfiguration(pluginAssembly);
            PluginOptions pluginOptions = new PluginOptions();
            pluginConfig.Bind(pluginOptions);

            services
                .AddSingleton<IStartupFilter>(new StartupFilter(next => appBuilder =>
                {
                    // With default options, /connect/authorize?authentication_type=Windows reaches
                    // later middleware as authentication_type=WindowsRemote, the name
                    // AddWindowsRemote registers.
                    appBuilder.UseMiddleware<RenameQueryValueMiddleware>(new PathString("/connect/authorize"), "authentication_type", "Windows", pluginOptions.AuthenticationType);
                    // Adding the rewrite before calling next puts it ahead of every middleware the
                    // app adds afterwards.
                    next(appBuilder);
                }))
                .AddAuthentication()
                .AddWindowsRemote(pluginOptions.AuthenticationType, pluginOptions.DisplayName, options =>
                {
                    options.SignInScheme = hostingContext.Configuration.GetSignInScheme();
                });
        });
    }
    #endregion
}
