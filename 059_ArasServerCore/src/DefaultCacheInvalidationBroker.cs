/*
 * Invalidation broker that works only locally. It removes the given ids, or the whole segment,
 * from the cache and then removes a tracking entry from MemoryCache.Default, so it needs no setup.
 */
using Aras.Server.Core.ConfigSections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Caching;

namespace Aras.Server.Core
{
    internal class DefaultCacheInvalidationBroker : CacheInvalidationBrokerBase
    {
        protected IDatabase Database;

        public DefaultCacheInvalidationBroker(ICacheManager cacheManager, CacheSegmentType cacheSegmentType, IDatabase database) : base(cacheManager, cacheSegmentType)
        {
            Database = database;
        }

        public override void Invalidate(string typeName, List<string> idlist)
        {
            // The type name plays no part here; only the ids are removed.
            RemoveFromCache(idlist);
            InvalidateTrackObject();
        }

        public override void Invalidate()
        {
            ClearCache();
            InvalidateTrackObject();
        }

        public override void EnsureInvalidationInitialized() { }

        private void InvalidateTrackObject()
        {
            // The key is built per segment and per database, for example
            // "trackObjectName_Session_" followed by the database id.
            string trackObjectName = string.Format(CultureInfo.InvariantCulture, "trackObjectName_{0}_{1}", CacheSegmentType, Database.Id);

            ObjectCache memoryCache = MemoryCache.Default;
            memoryCache.Remove(trackObjectName);
        }
    }
}
