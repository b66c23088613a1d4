/*
 * Asks the Innovator server which OAuth servers to use. The constructor derives an
 * OAuthServerDiscovery.aspx URL from the server URL. GetOAuthServerUrlsAsync sends a GET request
 * there and parses the JSON reply into URIs, placing those on the Innovator server's own host
 * first. Error statuses and an empty body become exceptions. An injected HttpClient is reused;
 * otherwise a client is created and disposed for each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Aras.Net;
using Newtonsoft.Json.Linq;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <inheritdoc />
    internal class OAuthServerUrlsProvider : IOAuthServerUrlsProvider
    {
        private readonly Uri _oauthServerDiscoveryUrl;
        // Created and disposed per connection or explicitly provided
        private readonly HttpClient _client;

        internal OAuthServerUrlsProvider(string innovatorServerUrl, HttpClient client = null)
        {
            if (!innovatorServerUrl.EndsWith("InnovatorServer.aspx", StringComparison.OrdinalIgnoreCase))
            {
                innovatorServerUrl = innovatorServerUrl + (innovatorServerUrl.EndsWith("/", StringComparison.Ordinal) ? string.Empty : "/") + "Server/";
            }
            else
            {
                innovatorServerUrl = Regex.Replace(innovatorServerUrl, "InnovatorServer.aspx$", string.Empty, RegexOptions.IgnoreCase);
            }
            _oauthServerDiscoveryUrl = new Uri(new Uri(innovatorServerUrl), "OAuthServerDiscovery.aspx");
            _client = client;
        }

        /// <inheritdoc />
        public virtual async Task<IEnumerable<Uri>> GetOAuthServerUrlsAsync(CancellationToken cancellationToken = default)
        {
            var response = await SendDiscoveryRequestAsync(cancellationToken).ConfigureAwait(false);
            return await ParseDiscoveryResponse(response).ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> SendDiscoveryRequestAsync(CancellationToken cancellationToken)
        {
            // The request message is disposed once the response arrives; the response itself goes
            // back to the caller.
            using (var request = new HttpRequestMessage(HttpMethod.Get, _oauthServerDiscoveryUrl))
            {
                if (_client == null)
                {
                    using (var handler = CreateHttpClientHandler(_oauthServerDiscoveryUrl))
                    using (var client = new HttpClient(handler))
                    {
                        return await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    }
                }

                return await _client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task<IEnumerable<Uri>> ParseDiscoveryResponse(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                string errorMessage = FormattableString.Invariant(
                    $"Cannot get OAuthServer urls from '{_oauthServerDiscoveryUrl}' url: ({(int)response.StatusCode}) {response.ReasonPhrase}.");

                // A 404 is raised as EndpointNotFoundException, while every other failing status
                // gives HttpRequestException.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new EndpointNotFoundException(errorMessage);
                }

                throw new HttpRequestException(errorMessage);
            }

            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (string.IsNullOrEmpty(content))
            {
                throw new EndpointNotFoundException(
                    FormattableString.Invariant($"Cannot get OAuthServer urls from '{_oauthServerDiscoveryUrl}' url."));
            }

            // Expects a body like {"locations":[{"uri":"..."}]}. Without a locations property the
            // result is an empty list, and invalid JSON throws from JObject.Parse.
            var jtokenLocations = JObject.Parse(content)["locations"];
            IEnumerable<Uri> locations = new List<Uri>();
            if (jtokenLocations != null)
            {
                // Deferred: the Uri objects are built when the caller enumerates the result, so a
                // missing or malformed uri throws at that point, not here.
                locations = jtokenLocations.Select(location => new Uri((string)location["uri"]));
                locations = PrioritizeHost(locations, _oauthServerDiscoveryUrl.Host);
            }

            return locations;
        }

        private static HttpClientHandler CreateHttpClientHandler(Uri requestUri)
        {
            return ApplicationRequestProvider.Instance.GetWebRequestHandler(
                requestUri,
                CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider());
        }

        private static IEnumerable<Uri> PrioritizeHost(IEnumerable<Uri> urls, string priorityHost)
        {
            // Stable OrderBy: URIs on the same host, compared ignoring case, move first, and each
            // group keeps the order it was listed in.
            urls = urls.OrderBy(url => string.Compare(url.Host, priorityHost, StringComparison.OrdinalIgnoreCase) == 0 ? 0 : 1);
            return urls;
        }
    }
}
