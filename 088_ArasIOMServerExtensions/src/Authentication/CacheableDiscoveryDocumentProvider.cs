using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// Resolves the discovery document in three cached steps: server URLs for three minutes, then
    /// the document and the key set with no expiry.
    /// </summary>
    internal sealed class CacheableDiscoveryDocumentProvider : IDiscoveryDocumentProvider
    {
        private readonly IOAuthServerUrlsProvider _oauthServerUrlsProvider;
        private readonly IDiscoveryDocumentResolver _discoveryDocumentResolver;
        private IKeySetProvider _keySetProvider;

        internal CacheableDiscoveryDocumentProvider(string innovatorServerUrl,
            HttpClient client = null, IDictionary<string, object> persistentCache = null, ObjectCache expiringCache = null)
        {
            _oauthServerUrlsProvider = new CacheableOAuthServerUrlsProvider(innovatorServerUrl, client, expiringCache);
            _discoveryDocumentResolver = new CacheableDiscoveryDocumentResolver(
                new DiscoveryDocumentResolver(client, persistentCache), persistentCache);
            // Key sets use the static process-wide cache, because no cache is passed here.
            _keySetProvider = new CacheableKeySetProvider(new KeySetProvider(client));
        }

        public async Task<DiscoveryDocument> GetDiscoveryDocumentAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var oauthServerUrls = await _oauthServerUrlsProvider.GetOAuthServerUrlsAsync(cancellationToken).ConfigureAwait(false);
            var discoveryDocument = await _discoveryDocumentResolver.ResolveDiscoveryDocumentAsync(oauthServerUrls, cancellationToken).ConfigureAwait(false);

            // KeySetJson is set on the returned document, which may be the shared cached instance,
            // so every call writes it again.
            discoveryDocument.KeySetJson = await _keySetProvider.GetKeySetAsync(new Uri(discoveryDocument.JwksUri), cancellationToken).ConfigureAwait(false);

            return discoveryDocument;
        }
    }
}
