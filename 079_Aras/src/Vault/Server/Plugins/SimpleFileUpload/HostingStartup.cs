/*
 * Registers the upload plugin with the web host when this assembly is loaded as a hosting startup.
 * Options are bound from the plugin's own configuration section, and a named HTTP client is set up
 * for the calls to CWS. The middleware and a header scanner are added as singletons. A startup
 * filter then puts the middleware at the front of the pipeline and logs the endpoint name and the
 * impersonated user once the options are resolved.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Aras.ConfigurableWebServices.Authentication;
using Aras.Net;
using Aras.Plugins.Infrastructure;
using Aras.Vault.Server.Plugins.SimpleFileUpload.Extensions;
using System.Net.Http;
using System.Reflection;

[assembly: HostingStartup(typeof(Aras.Vault.Server.Plugins.SimpleFileUpload.HostingStartup))]

namespace Aras.Vault.Server.Plugins.SimpleFileUpload
{
  internal class HostingStartup : IHostingStartup
  {
    public void Configure(IWebHostBuilder builder)
    {
      builder.ConfigureServices((hostingContext, services) =>
      {
        Assembly pluginAssembly = typeof(HostingStartup).Assembly;
        // When no enabled entry names this assembly, the section is empty, so PluginOptions keeps
        // its defaults, File and vadmin.
        var customConfiguration = hostingContext.Configuration.GetPluginConfiguration(pluginAssembly);

        services
          .AddHttpClient("Aras.CWS.HttpClient")
          .ConfigureUsingArasNet(
            ApplicationRequestProvider.Instance,
            () => new SocketsHttpHandler
            {
              UseCookies = false
            })
          .ConfigureHttpClient(client => client.DefaultRequestHeaders.Connection.Add("Keep-Alive"));

        services
          .AddLogging()
          .Configure<PluginOptions>(customConfiguration)
          .AddSingleton<SimpleFileUploadMiddleware>()
          .AddSingleton<IApiKeySourceHeadersScanner, ApiKeySourceHeadersScanner>()
          .AddSingleton<IStartupFilter>(new StartupFilter(next => appBuilder =>
          {
            appBuilder.UseMiddleware<SimpleFileUploadMiddleware>();
            PluginOptions pluginOptions = appBuilder.ApplicationServices.GetRequiredService<IOptions<PluginOptions>>().Value;
            appBuilder.ApplicationServices
              .GetRequiredService<ILoggerFactory>()
              .CreateLogger<HostingStartup>()
              .NotifyPluginLoaded(pluginOptions.SfurEndpointName, pluginOptions.UserAllowedToRequestAccessToken);
            next(appBuilder);
          }));
      });
    }
  }
}
