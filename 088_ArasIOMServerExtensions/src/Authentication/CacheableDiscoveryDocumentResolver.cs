using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Aras.IOM.OAuth;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class CacheableDiscoveryDocumentResolver : IDiscoveryDocumentResolver
    {
        /// <summary>
        /// Shared for the life of the process by every instance built without a cache.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _globalCache = new ConcurrentDictionary<string, object>();

        private readonly IDiscoveryDocumentResolver _discoveryDocumentResolver;
        private readonly IDictionary<string, object> _cache;

        internal CacheableDiscoveryDocumentResolver(IDiscoveryDocumentResolver resolver, IDictionary<string, object> cache = null)
        {
            _discoveryDocumentResolver = resolver;
            _cache = cache ?? _globalCache;
        }

        public async Task<DiscoveryDocument> ResolveDiscoveryDocumentAsync(IEnumerable<Uri> oauthServerUrls, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cacheKey = GetCacheKey(oauthServerUrls);
            // Entries never expire. A cached value that is not a DiscoveryDocument fails the cast.
            if (_cache.TryGetValue(cacheKey, out object cached))
            {
                return (DiscoveryDocument)cached;
            }

            var discoveryDocument = await _discoveryDocumentResolver.ResolveDiscoveryDocumentAsync(oauthServerUrls, cancellationToken).ConfigureAwait(false);
            _cache[cacheKey] = discoveryDocument;
            return discoveryDocument;
        }

        private static string GetCacheKey(IEnumerable<Uri> oauthServerUrls)
        {
            // The key follows the URL order: URLs A and B give "A|B", not "B|A". Case is kept.
            return string.Join<Uri>("|", oauthServerUrls);
        }
    }
}
