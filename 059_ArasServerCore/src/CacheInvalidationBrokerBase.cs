/*
 * Base for invalidation brokers bound to one segment. Subclasses decide when invalidation happens
 * and use RemoveFromCache or ClearCache, which fetch the segment from the cache manager on each
 * call.
 */
using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    internal abstract class CacheInvalidationBrokerBase : ICacheInvalidationBroker
    {
        protected CacheInvalidationBrokerBase(ICacheManager cacheManager,
            CacheSegmentType cacheSegmentType)
        {
            this.CacheManager = cacheManager;
            this.CacheSegmentType = cacheSegmentType;
        }

        internal CacheSegmentType CacheSegmentType { get; }

        internal ICacheManager CacheManager { get; }

        public abstract void Invalidate(string typeName, List<string> idlist);

        public abstract void Invalidate();

        public abstract void EnsureInvalidationInitialized();

        protected void RemoveFromCache(List<string> idlist)
        {
            // The segment is fetched again on each call, so removal acts on whatever ItemCache the
            // manager currently holds.
            this.CacheManager.GetCacheSegment(this.CacheSegmentType).Remove(idlist.ToArray());
        }

        protected void ClearCache()
        {
            this.CacheManager.GetCacheSegment(this.CacheSegmentType).Clear();
        }
    }
}
