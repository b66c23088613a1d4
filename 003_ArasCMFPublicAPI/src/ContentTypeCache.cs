/*
 * Builds an in-memory list of content type descriptions when it is constructed, then answers
 * lookups against that list by element type name or by linked item type name. The constructor
 * stores the database and cache handles and then calls Init. Init reads the content type list
 * through the shared cache and, for each entry, fetches the full description keyed by its linked
 * item type id. Later lookups only scan this list, so content types added after construction are
 * not seen by this instance. Property lookups go straight to the properties cache.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.CMF.PublicAPI
{
    internal class ContentTypeCache : IContentTypeCache
    {
        private readonly IDatabase _db;
        private readonly ICache _cache;
        private readonly ICacheItemType _itemTypeCache;
        private readonly ICacheProperties _propertiesCache;
        /// <summary>
        /// Filled once by Init, in the order of the cached list; that order decides which entry
        /// FirstOrDefault returns when several qualify.
        /// </summary>
        private readonly List<ContentTypeInfo> _contentTypeInfoList = new List<ContentTypeInfo>();

        internal ContentTypeCache(IDatabase db, ICache cache, ICacheItemType itemTypeCache, ICacheProperties propertiesCache)
        {
            _db = db;
            _cache = cache;
            _itemTypeCache = itemTypeCache;
            _propertiesCache = propertiesCache;
            // Init has to run last because it reads _cache, _db and _itemTypeCache.
            Init();
        }

        private void Init()
        {
            var cachedList = GetContentTypeListFromCache();
            foreach (var contentTypeMetaInfo in cachedList.ContentTypeInfoList)
            {
                var contentTypeInfo = GetContentTypeInfoByLinkedItemTypeFromCache(CriteriaType.Id, contentTypeMetaInfo.LinkedItemTypeId);
                _contentTypeInfoList.Add(contentTypeInfo);
            }
        }

        /// <summary>
        /// Returns the first content type that declares an element type with this name, compared
        /// case-insensitively, or null if none does.
        /// </summary>
        public ContentTypeInfo GetContentTypeInfo(string elementTypeName)
        {
            return _contentTypeInfoList.FirstOrDefault(x =>
                x.ContentElementTypes.FirstOrDefault(y => string.Equals(y.Name, elementTypeName, System.StringComparison.OrdinalIgnoreCase)) !=
                null);
        }

        public PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId)
        {
            return _propertiesCache.GetPropertyInfoById(sourceId, propId);
        }

        /// <summary>
        /// Resolves each entry's linked item type through the item type cache on every call.
        /// </summary>
        public ContentTypeInfo GetContentTypeInfoByType(string typeName)
        {
            return _contentTypeInfoList.FirstOrDefault(x =>
                string.Equals(x.GetLinkedItemType(_itemTypeCache).Name, typeName, System.StringComparison.OrdinalIgnoreCase));
        }

        private ContentTypeInfo GetContentTypeInfoByLinkedItemTypeFromCache(CriteriaType criteriaType, string criteria)
        {
            var id = criteriaType == CriteriaType.Id ? criteria : _itemTypeCache.GetItemTypeId(criteria);
            // The key is derived from the id, so each linked item type gets its own cache entry;
            // the lambda builds the description from the Innovator database when the cache invokes
            // it.
            return _cache.CacheDriver<ContentTypeInfo>(ContentTypeInfo.GetKey(id),
                key => ContentTypeInfo.InitContentTypeInfo(id, (IInnovatorDatabase)_db.InnDatabase));
        }

        private ContentTypeList GetContentTypeListFromCache()
        {
            return _cache.CacheDriver<ContentTypeList>(ContentTypeList.GetKey(),
                key => ContentTypeList.GetInstance((IInnovatorDatabase)_db.InnDatabase));
        }
    }
}
