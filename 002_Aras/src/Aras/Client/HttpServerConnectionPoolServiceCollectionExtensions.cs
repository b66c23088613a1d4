/*
 * Registers the services behind server connections: the container holds one shared
 * IServerConnectionPool, while the connection creator, connection manager and token provider
 * factory are built anew on each resolve.
 */
using System.Net.Http;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Aras.Client
{
  internal static class HttpServerConnectionPoolServiceCollectionExtensions
  {
    internal static IServiceCollection AddHttpServerConnectionPoolServices(this IServiceCollection services)
    {
      services.AddSingleton<IServerConnectionPool, HttpServerConnectionPool>();
      services.AddTransient<IHttpServerConnectionCreator, HttpServerConnectionCreator>();
      services.AddTransient<IHttpServerConnectionManager, HttpServerConnectionManager>();
      services.AddTransient<ITokenProviderFactory, TokenProviderFactory>();
      services.AddTransient<IDiscoveryDocumentProvider>(provider =>
      {
        var serverConnectionConfigurationOptions = provider.GetRequiredService<IOptions<ServerConnectionConfiguration>>();
        // The factory reads the configured InnovatorServerUrl at resolve time, so each resolve
        // yields a new CacheableDiscoveryDocumentProvider bound to that URL.
        var cacheableDiscoveryDocumentProvider = new CacheableDiscoveryDocumentProvider(serverConnectionConfigurationOptions.Value.InnovatorServerUrl);
        return cacheableDiscoveryDocumentProvider;
      });

      return services;
    }
  }
}
