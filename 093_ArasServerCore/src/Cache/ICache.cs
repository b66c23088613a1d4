using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Aras.IOME;

namespace Aras.Server.Core
{
    /// <summary>
    /// The server cache as its users see it; clearing an item also clears what depends on the
    /// polymorphic types the item type belongs to.
    /// </summary>
    public interface ICache
    {
        /// <summary>Every registered cache dependency.</summary>
        ICacheDependencies Dependencies { get; }

        void AddCacheMessage(XmlDocument responseDom);

        T CacheDriver<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable;

        IDictionary<ArrayList, T> CacheDriver<T>(IEnumerable<ArrayList> keys, GetCacheableValuesForCache<T> fcn) where T : ICacheable;

        T CacheDriverNotNull<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable;

        void ClearAllServerCaches();

        void ClearCachedItem(string itemTypeName, IReadOnlyCollection<string> idList);

        void ClearCachedItemById(string itemTypeName, string id);

        void ClearCachedItemById(string itemTypeName, string id, string comment);

        ItemCache GetDatabaseCache(CacheSegmentType cacheSegmentType);

        ICacheInvalidationBroker GetDatabaseCacheInvalidationBroker(CacheSegmentType cacheSegmentType);

        void RollBackAllServerCaches();
    }
}
