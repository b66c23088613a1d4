/*
 * Serves the crawler list and the indexed configuration list through the shared cache, with each
 * lookup keyed by the list's own GetKey and built by its GetInstance factory. The two attributes
 * name, for each list, the method that reports the item types it depends on.
 */
using Aras.IOM;

namespace Aras.Server.Core
{
    [CacheDependency(
    CacheSegmentType.Extension,
    typeof(EnterpriseSearch.IndexedConfigurationList),
    nameof(EnterpriseSearch.IndexedConfigurationList.GetItemTypeDependencies))]
    [CacheDependency(
    CacheSegmentType.Extension,
    typeof(CrawlerInfoList),
    nameof(CrawlerInfoList.GetItemTypeDependencies))]
    internal class CacheEnterpriseSearch : ICacheEnterpriseSearch
    {
        private readonly ICache _cache;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly IDatabase _database;

        public CacheEnterpriseSearch(ICache cache, ICacheItemType cacheItemType, ICacheProperties cacheProperties, IDatabase database)
        {
            _cache = cache;
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _database = database;
        }

        public CrawlerInfoList GetCrawlerInfoList()
        {
            // The factory ignores its key argument because the key is fixed by GetKey, and it
            // builds the crawler list from the raw InnovatorDatabase.
            return _cache.CacheDriver(CrawlerInfoList.GetKey(), key => CrawlerInfoList.GetInstance(_database.InnDatabase));
        }

        public EnterpriseSearch.IndexedConfigurationList GetIndexedConfigurations()
        {
            // Unlike the crawler list, this factory builds from the database wrapper together with
            // the item type and property caches.
            return _cache.CacheDriver(EnterpriseSearch.IndexedConfigurationList.GetKey(), key => EnterpriseSearch.IndexedConfigurationList.GetInstance(_database, _cacheItemType, _cacheProperties));
        }
    }
}
