/*
 * Builds the per-item expiration policy from the shared settings: null when caching is off,
 * otherwise a policy whose sliding expiration comes from the settings.
 */
namespace Aras.Server.Core.AccessControl.Cache
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Caching;

    internal class CacheItemPolicyCore
    {
        private readonly AccessControlCacheSettings _cacheSettings;

        public CacheItemPolicyCore([NotNull] AccessControlCacheSettings cacheSettings)
        {
            _cacheSettings = cacheSettings;
        }

        public CacheItemPolicy? Get()
        {
            CacheItemPolicy? policy = null;

            if (_cacheSettings.CacheSettings != null)
            {
                // Sliding expiration restarts on each access, so a ten-minute span drops an entry
                // ten minutes after it was last read.
                policy = new CacheItemPolicy
                {
                    SlidingExpiration = _cacheSettings.CacheSettings.SlidingExpiration
                };
            }
            return policy;
        }
    }
}
