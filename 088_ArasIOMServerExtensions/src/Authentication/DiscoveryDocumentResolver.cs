/*
 * Fetches the OpenID Connect discovery document by trying OAuth server URLs in turn and returning
 * the first one that answers with success. The URL that last worked is kept in a cache, which by
 * default is a static dictionary shared by all instances in the process, and later calls try it
 * first. Each URL's failure is collected, and all are thrown together once every URL has failed;
 * cancellation by the caller stops the loop at once. An injected HttpClient is reused; without
 * one, a client and handler are created and disposed for each request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Aras.IOM.OAuth;
using Aras.Net;

namespace Aras.IOM.ServerExtensions.Authentication
{
    ///<inheritdoc/>
    internal class DiscoveryDocumentResolver : IDiscoveryDocumentResolver
    {
        /// <summary>
        /// Cache key for the Uri that last returned a document.
        /// </summary>
        private const string LastAccessibleUrlKey = "LastAccessibleUrl";

        // Shared across all DiscoveryDocumentResolver instances of a process
        private static readonly ConcurrentDictionary<string, object> _globalCache
            = new ConcurrentDictionary<string, object>();

        // Injected as a process level single instance
        private readonly IDictionary<string, object> _cache;
        // Created and disposed per connection or explicitly provided as the process single instance
        private readonly HttpClient _client;

        internal DiscoveryDocumentResolver(HttpClient client = null, IDictionary<string, object> cache = null)
        {
            _client = client;
            // With no cache supplied, every such instance shares _globalCache, so one resolver's
            // success changes the URL order for the others.
            _cache = cache ?? _globalCache;
        }

        /// <inheritdoc/>
        public async Task<DiscoveryDocument> ResolveDiscoveryDocumentAsync(
            IEnumerable<Uri> oauthServerUrls,
            CancellationToken cancellationToken = default)
        {
            // Give priority to last accessible URL
            if (_cache.TryGetValue(LastAccessibleUrlKey, out var lastAccessibleUrl))
            {
                // Moves the last working URL to the front; the value was stored as a Uri on an
                // earlier success.
                oauthServerUrls = PrioritizeUrl(oauthServerUrls, (Uri)lastAccessibleUrl);
            }

            IList<Exception> exceptions = new List<Exception>();
            // This may be a deferred OrderBy that is evaluated here; an empty list skips the loop
            // and goes straight to the aggregated throw with no collected exceptions.
            foreach (Uri oauthServerUrl in oauthServerUrls)
            {
                // Build the URL of the well-known OAuth 2.0/OIDC endpoint
                Uri endpointUrl = new Uri(
                    EnsureTrailingSlash(oauthServerUrl),
                    ".well-known/openid-configuration"
                );

                try
                {
                    var response = await SendDiscoveryDocumentRequestAsync(endpointUrl, cancellationToken).ConfigureAwait(false);
                    var discoveryDocument = await ParseDiscoveryDocumentResponseAsync(response).ConfigureAwait(false);

                    // Recorded only after the document parses, so a URL that returns an error
                    // status or bad content never gets priority.
                    _cache[LastAccessibleUrlKey] = oauthServerUrl;
                    return discoveryDocument;
                }
                catch (Exception e) when (!(e is OperationCanceledException) || !cancellationToken.IsCancellationRequested)
                {
                    // Cancellation by the caller is excluded from the filter and propagates at once
                    // instead of moving on to the next URL; a request timeout moves on.
                    var ex = new InvalidOperationException(
                        FormattableString.Invariant($"Cannot get OAuthServer discovery document from '{oauthServerUrl}' url."),
                        e
                    );
                    exceptions.Add(ex);
                }
            }

            throw ExceptionFactory.CreateAggregatedException("Cannot get OAuthServer discovery document.", exceptions);
        }

        private async Task<HttpResponseMessage> SendDiscoveryDocumentRequestAsync(Uri discoveryEndpointUrl, CancellationToken cancellationToken)
        {
            if (_client == null)
            {
                // Without an injected client, a handler with its own cookie container is taken
                // from the application request provider, and it is disposed after this single
                // call.
                using (var handler = CreateHttpClientHandler(discoveryEndpointUrl))
                using (var client = new HttpClient(handler))
                {
                    return await client.GetAsync(discoveryEndpointUrl, cancellationToken).ConfigureAwait(false);
                }
            }

            return await _client.GetAsync(discoveryEndpointUrl, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<DiscoveryDocument> ParseDiscoveryDocumentResponseAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant($"Request failed: ({(int)response.StatusCode}) {response.ReasonPhrase}.")
                );
            }

            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return new DiscoveryDocument(content);
        }

        private static HttpClientHandler CreateHttpClientHandler(Uri requestUrl)
        {
            return ApplicationRequestProvider.Instance.GetWebRequestHandler(
                requestUrl,
                CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider());
        }

        private static Uri EnsureTrailingSlash(Uri oauthServerUrl)
        {
            var uri = oauthServerUrl.AbsoluteUri;
            if (!uri.EndsWith("/", StringComparison.Ordinal))
            {
                uri += "/";
                oauthServerUrl = new Uri(uri);
            }
            return oauthServerUrl;
        }

        /// <summary>
        /// OrderBy is stable, so the URL matching the priority (absolute URI compared ignoring
        /// case) comes first and the rest keep their order; e.g. [A, B, C] with priority B gives
        /// [B, A, C], and a priority not in the list changes nothing.
        /// </summary>
        private static IEnumerable<Uri> PrioritizeUrl(IEnumerable<Uri> urls, Uri priorityUrl)
        {
            urls = urls.OrderBy(url => Uri.Compare(url, priorityUrl, UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0 ?
                        0 : 1
                    );

            return urls;
        }
    }
}
