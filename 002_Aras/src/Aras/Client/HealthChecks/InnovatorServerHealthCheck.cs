/*
 * Health check for the Innovator server that sends an HTTP GET to DBList.aspx, resolved against
 * the base URL from the URL provider. Each call builds a fresh UriHealthCheck and gives it a
 * delegate that creates the named HttpClient. The result of that check is returned unchanged.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HealthChecks.Uris;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.Client.HealthChecks
{
    internal class InnovatorServerHealthCheck : IHealthCheck
    {
        /// <summary>
        /// Name used to request the HttpClient from the factory, so any client configuration
        /// registered under this name applies to the probe.
        /// </summary>
        internal const string HttpClientName = "InnovatorServerHealthCheck";
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;

        public InnovatorServerHealthCheck(
            IHttpClientFactory httpClientFactory,
            IInnovatorServerUrlProvider innovatorServerUrlProvider)
        {
            _httpClientFactory = httpClientFactory;
            _innovatorServerUrlProvider = innovatorServerUrlProvider;
        }

        public Task<HealthCheckResult> CheckHealthAsync(
            HealthCheckContext context,
            CancellationToken cancellationToken = default)
        {
            string innovatorServerBase = _innovatorServerUrlProvider.GetInnovatorServerBaseUrl();
            var requestUri = new System.Uri(
                    new System.Uri(innovatorServerBase),
                    "DBList.aspx");
            var check = new UriHealthCheck(
                new UriHealthCheckOptions()
                    .UseGet() // use GET instead of HEAD request
                    .AddUri(requestUri),
                    () => _httpClientFactory.CreateClient(HttpClientName) // http client check is done through the IHttpClientFactory
            );

            return check.CheckHealthAsync(context, cancellationToken);
        }
    }
}
