using Aras.IOME;

namespace Aras.Server.Core
{
    /// <summary>The cache segments of the current database, and their invalidation brokers.</summary>
    internal interface ICacheManager
    {
        ItemCache GetCacheSegment(CacheSegmentType cacheSegmentType);

        ICacheInvalidationBroker GetCacheInvalidationBroker(CacheSegmentType cacheSegmentType);
    }
}
