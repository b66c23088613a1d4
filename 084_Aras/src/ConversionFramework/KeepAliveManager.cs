using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.ConversionFramework
{
    /// <summary>
    /// Keeps the service alive by requesting its own URL, once a non-blocking request has told
    /// it that URL.
    /// </summary>
    internal class KeepAliveManager
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<KeepAliveManager> _logger;
        private volatile Uri _uri;

        public KeepAliveManager(IHttpClientFactory httpClientFactory, ILogger<KeepAliveManager> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public void EnableKeepAlive(Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Sends one request to the remembered URL; does nothing before keep-alive is enabled.
        /// </summary>
        public async Task KeepAlive(CancellationToken cancellationToken)
        {
            var uri = _uri;
            if (uri == null)
            {
                return;
            }
            var client = _httpClientFactory.CreateClient(HttpClients.KeepAliveHttpClient);
            using var response = await client.GetAsync(uri, cancellationToken);
            _logger.LogDebug("KeepAlive request to {Uri} answered {StatusCode}", uri, (int)response.StatusCode);
        }
    }
}
