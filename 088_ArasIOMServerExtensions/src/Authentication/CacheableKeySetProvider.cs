using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class CacheableKeySetProvider : IKeySetProvider
    {
        /// <summary>
        /// Process-wide cache shared by instances built without one. Entries never expire.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _globalCache = new ConcurrentDictionary<string, string>();
        private readonly IKeySetProvider _keySetProvider;
        private readonly IDictionary<string, string> _cache;

        internal CacheableKeySetProvider(IKeySetProvider keySetProvider, IDictionary<string, string> cache = null)
        {
            _keySetProvider = keySetProvider;
            _cache = cache ?? _globalCache;
        }

        public async Task<string> GetKeySetAsync(System.Uri jwksUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Upper-cased, so URIs that differ only in case share one entry.
            var cacheKey = jwksUri.ToString().ToUpperInvariant();
            if (_cache.TryGetValue(cacheKey, out string cached))
            {
                return cached;
            }

            string keySet = await _keySetProvider.GetKeySetAsync(jwksUri, cancellationToken).ConfigureAwait(false);
            _cache[cacheKey] = keySet;
            return keySet;
        }
    }
}
