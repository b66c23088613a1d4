/*
 * Reports the health of the Innovator server by sending a GET request to the configured
 * database-list URL. It hands the request and result handling to UriHealthCheck from
 * HealthChecks.Uris. Each call builds a fresh check, so the URL is read from the shared
 * configuration at the moment of checking.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HealthChecks.Uris;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.OAuth.Server.HelthChecks
{
    internal class InnovatorServerHealthCheck : IHealthCheck
    {
        private const string HttpClientHealthCheckName = "HttpOAuthClientHealthCheck";

        private readonly AppConfiguration _appConfiguration;
        private readonly IHttpClientFactory _httpClientFactory;

        public InnovatorServerHealthCheck(
            AppConfiguration appConfiguration,
            IHttpClientFactory httpClientFactory)
        {
            _appConfiguration = appConfiguration;
            _httpClientFactory = httpClientFactory;
        }

        public Task<HealthCheckResult> CheckHealthAsync(
            HealthCheckContext context,
            CancellationToken cancellationToken = new CancellationToken())
        {
            var healthCheckUri = _appConfiguration.DbListUrl;

            var healthCheck = new UriHealthCheck(
                new UriHealthCheckOptions()
                    .UseGet()
                    .AddUri(healthCheckUri),
                () => _httpClientFactory.CreateClient(HttpClientHealthCheckName));

            // The result and the cancellation behaviour come directly from UriHealthCheck.
            return healthCheck.CheckHealthAsync(context, cancellationToken);
        }
    }
}
