/*
 * Removes identity lists from the process-level database cache once their last activity is older
 * than the configured cache expiration interval. Execute asks ExpiredIdentityLists for the stale
 * ids. That method reads the configuration, scans the cached entries and filters them through
 * IsExpired. The collected ids are then cleared under the "IdentityListInfo" item type in one
 * call.
 */
using Aras.Server.Core.ConfigSections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.Application.IdentityList.ClearExpired
{
    internal class ClearExpiredCache
    {
        private readonly ICache _cache;
        private readonly Configuration.GetConfigurationQuery _getConfigurationQuery;

        public ClearExpiredCache(Configuration.GetConfigurationQuery getConfigurationQuery, ICache cache)
        {
            _getConfigurationQuery = getConfigurationQuery;
            _cache = cache;
        }

        public virtual void Execute()
        {
            var expiredCachedIdentityLists = ExpiredIdentityLists();
            // When nothing has expired, the clear call is skipped entirely.
            if (expiredCachedIdentityLists.Count > 0)
            {
                _cache.ClearCachedItem(
                    "IdentityListInfo", expiredCachedIdentityLists);
            }
        }

        /// <summary>
        /// Cast throws InvalidCastException if the cached group holds any item that is not an
        /// IdentityListInfoCacheable.
        /// </summary>
        private List<string> ExpiredIdentityLists()
        {
            // The bound is now minus CacheExpirationInterval. With the 3-hour default at 12:00 UTC
            // the bound is 09:00. An entry last active at 08:59 is expired, but one at 09:00 is
            // not, because IsExpired compares strictly.
            var expirationTime = DateTime.UtcNow.Subtract(GetCacheExpirationInterval());

            // The segment IdentityListDbContainer's cache dependency stores the lists in.
            return _cache.GetDatabaseCache(CacheSegmentType.Process)
                .GetItemsById("F685F4A562294B98A5E377E4F7F5F7B2").Cast<IdentityListInfoCacheable>()
                .Where(x => IsExpired(x, expirationTime))
                .Select(x => x.IdentityListId)
                .ToList();
        }

        private TimeSpan GetCacheExpirationInterval()
        {
            return _getConfigurationQuery.Ask(new Configuration.Request()).CacheExpirationInterval;
        }

        private static bool IsExpired(IdentityListInfoCacheable x, DateTime expirationTime)
        {
            return x.LastActivityTime < expirationTime;
        }
    }
}
