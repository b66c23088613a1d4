using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Aras.IOME;

namespace Aras.Server.Core
{
    /// <summary>
    /// The server cache of one scope: read-through lookups in the segment a type is registered in,
    /// invalidation by changed items, and undo of this scope's additions.
    /// </summary>
    public interface IBaseCache
    {
        ItemCache GetDatabaseCache(CacheSegmentType cacheSegmentType);

        /// <summary>The cached value, or fcn's value (null included) stored and returned.</summary>
        T CacheDriver<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable;

        IDictionary<ArrayList, T> CacheDriver<T>(IEnumerable<ArrayList> keys, GetCacheableValuesForCache<T> fcn) where T : ICacheable;

        /// <summary>Like CacheDriver, but a null is never stored.</summary>
        T CacheDriverNotNull<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable;

        ICacheInvalidationBroker GetDatabaseCacheInvalidationBroker(CacheSegmentType cacheSegmentType);

        void ClearAllServerCaches();

        void RollBackAllServerCaches();

        void ClearCachedItemById(string itemTypeName, string id);

        void ClearCachedItemById(string itemTypeName, string id, string comment);

        void ClearCachedItem(string itemTypeName, IReadOnlyCollection<string> idList, IReadOnlyCollection<string> affectedPolymorphics);

        /// <summary>Tells the client, in the SOAP response, which item ids were changed.</summary>
        void AddCacheMessage(XmlDocument responseDom);
    }
}
