/*
 * A thin front over IBaseCache that most members simply forward to. ClearCachedItem first resolves
 * the item type by name through ICacheItemType and collects the names of the item types listed in
 * its MorphaeSourceIds. It then hands these to the base cache, so dependent entries registered for
 * those types are invalidated as well. The overloads of ClearCachedItemById route through this
 * expansion rather than the base class's own overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    internal class Cache : ICache
    {
        private readonly IBaseCache _baseCache;
        private readonly ICacheItemType _cacheItemType;
        private readonly ILogger _logger;

        public Cache(IBaseCache baseCache, ICacheItemType cacheItemType, ILogger<Cache> logger, ICacheDependencies cacheDependencies)
        {
            _baseCache = baseCache;
            _cacheItemType = cacheItemType;
            _logger = logger;
            Dependencies = cacheDependencies;
        }

        /// <inheritdoc />
        public ICacheDependencies Dependencies { get; }

        public void AddCacheMessage(XmlDocument responseDom)
        {
            _baseCache.AddCacheMessage(responseDom);
        }

        public T CacheDriver<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable
        {
            return _baseCache.CacheDriver(key, fcn);
        }

        public IDictionary<ArrayList, T> CacheDriver<T>(IEnumerable<ArrayList> keys, GetCacheableValuesForCache<T> fcn)
            where T : ICacheable
        {
            return _baseCache.CacheDriver(keys, fcn);
        }

        public T CacheDriverNotNull<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T: ICacheable
        {
            return _baseCache.CacheDriverNotNull(key, fcn);
        }

        public void ClearAllServerCaches()
        {
            _baseCache.ClearAllServerCaches();
        }

        /// <summary>
        /// Item type X with MorphaeSourceIds {i1, i2} passes the names of i1 and i2 to the base
        /// cache, which then adds X itself. A null or empty name skips the lookup but is still
        /// forwarded.
        /// </summary>
        public void ClearCachedItem(string itemTypeName, IReadOnlyCollection<string> idList)
        {
            var affectedItemTypeNames = new List<string>();

            if (!string.IsNullOrEmpty(itemTypeName))
            {
                // Ignore system item types
                if (itemTypeName != "ActiveUser" && itemTypeName != "ObjectInfo" && itemTypeName != "UserInfo" &&
                    itemTypeName != "FunctionProtectionToken" && itemTypeName != "IdentityListInfo")
                {
                    //with such changed we should clear filter based cache for types where item_type_id = ClearCachedItemItemType.type_id when pydpoly = 1
                    var itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);

                    var strIDs = itemType.MorphaeSourceIds;
                    foreach (var strID in strIDs)
                    {
                        // Each source id is resolved with the throwing lookup, so an id with no
                        // item type aborts the whole clear.
                        var morphaeSource = _cacheItemType.GetItemType(CriteriaType.Id, strID);
                        affectedItemTypeNames.Add(morphaeSource.Name);
                    }
                }
            }
            _baseCache.ClearCachedItem(itemTypeName, idList, affectedItemTypeNames.AsReadOnly());
        }

        /// <inheritdoc />
        public void ClearCachedItemById(string itemTypeName, string id)
        {
            ClearCachedItemById(itemTypeName, id, null);
        }

        /// <inheritdoc />
        public void ClearCachedItemById(string itemTypeName, string id, string comment)
        {
            if (string.IsNullOrEmpty(itemTypeName))
            {
                throw new ArgumentNullException(nameof(itemTypeName));
            }

            if (comment == null)
                comment = string.Format(
                    CultureInfo.InvariantCulture,
                    "ClearCachedItem: {0}",
                    (object)itemTypeName);

            _logger.LogDebug("comment: {Comment}, id: {Id}", VeracodeHelper.SanitizeString(comment), VeracodeHelper.SanitizeString(id));

            ClearCachedItem(itemTypeName, new[] { id });
        }

        public ItemCache GetDatabaseCache(CacheSegmentType cacheSegmentType)
        {
            return _baseCache.GetDatabaseCache(cacheSegmentType);
        }

        public ICacheInvalidationBroker GetDatabaseCacheInvalidationBroker(CacheSegmentType cacheSegmentType)
        {
            return _baseCache.GetDatabaseCacheInvalidationBroker(cacheSegmentType);
        }

        public void RollBackAllServerCaches()
        {
            _baseCache.RollBackAllServerCaches();
        }
    }
}
