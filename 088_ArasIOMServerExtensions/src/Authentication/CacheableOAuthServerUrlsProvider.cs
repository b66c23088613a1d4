using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Caching;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class CacheableOAuthServerUrlsProvider : OAuthServerUrlsProvider
    {
        /// <summary>
        /// Named process-wide MemoryCache, used when no cache is passed.
        /// </summary>
        private static readonly MemoryCache GlobalCache = new MemoryCache(typeof(CacheableOAuthServerUrlsProvider).FullName);
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(3);

        private readonly ObjectCache _cache;
        private readonly string _cacheKey;

        internal CacheableOAuthServerUrlsProvider(string innovatorServerUrl,
            HttpClient httpClient = null, ObjectCache cache = null)
            : base(innovatorServerUrl, httpClient)
        {
            _cache = cache ?? GlobalCache;
            // A null server URL throws here. Upper-casing makes the key ignore case.
            _cacheKey = innovatorServerUrl.ToUpperInvariant();
        }

        public override async Task<IEnumerable<Uri>> GetOAuthServerUrlsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var urls = (IEnumerable<Uri>)_cache.Get(_cacheKey);
            if (urls == null)
            {
                urls = await base.GetOAuthServerUrlsAsync(cancellationToken).ConfigureAwait(false);
                // Empty results are not cached, so the next call asks the server again.
                if (urls.Any())
                {
                    // Expires three minutes after it is added. Add leaves an entry already added
                    // by another caller unchanged.
                    _cache.Add(_cacheKey, urls, DateTimeOffset.UtcNow.Add(CacheDuration));
                }
            }
            return urls;
        }
    }
}
