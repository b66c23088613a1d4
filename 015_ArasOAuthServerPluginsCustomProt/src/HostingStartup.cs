/*
 * Hooks the custom protocol plugin into the host when it loads this assembly's hosting startup.
 * The custom protocol information is registered as the protocol provider singleton, and a startup
 * filter puts the header-translating middleware ahead of the rest of the pipeline.
 */
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

[assembly: HostingStartup(typeof(Aras.OAuth.Server.Plugins.CustomProtocol.HostingStartup))]
namespace Aras.OAuth.Server.Plugins.CustomProtocol;

internal class HostingStartup : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        builder.ConfigureServices(services =>
        {
            services.AddSingleton<IProtocolInfoProvider, CustomProtocolInfoProvider>();
            services.AddSingleton<IStartupFilter>(
                new StartupFilter(next =>
                    appBuilder =>
                    {
                        appBuilder.UseMiddleware<CustomProtocolTypeMiddleware>();
                        // Calling next after the middleware puts every later stage behind it, so
                        // all requests pass through translation first.
                        next(appBuilder);
                    }
                )
            );
        });
    }
}
