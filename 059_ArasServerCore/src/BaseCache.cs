/*
 * Reads and fills per-segment in-memory caches for cacheable objects, and records what the current
 * instance changed so it can be rolled back or reported. Each CacheDriver variant maps the
 * requested type to its segment through the dependency registry, applies the session language to
 * the key, and returns a hit; on a miss it calls the supplied factory and stores the result
 * through AddCacheItem. AddCacheItem also records the key in _keysAdded, which
 * RollBackAllServerCaches later uses to remove exactly those entries. ClearCachedItem gathers
 * modified ids into _idsModified and asks each affected segment's invalidation broker to drop
 * entries, and AddCacheMessage writes those ids into a SOAP response.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Veracode;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    [CacheDependency(CacheSegmentType.Item, typeof(ContentTypeInfo), nameof(ContentTypeInfo.GetItemTypeDependencies))]
    [CacheDependency(CacheSegmentType.Item, typeof(ContentTypeList), nameof(ContentTypeList.GetItemTypeDependencies))]
    internal class BaseCache : IBaseCache
    {
        private readonly ICacheManager _cacheManager;
        private readonly IInnovatorServerConfig _serverConfig;
        private readonly ISessionI18nProvider _sessionI18NProvider;
        private readonly ILogger _logger;
        private readonly ICacheDependencies _dependencies;

        /// <summary>
        /// Maps every key this instance stored to the segment it went into, so rollback can find
        /// the right segment without searching. ArrayList does not override Equals, so keys here
        /// are matched by reference.
        /// </summary>
        protected readonly Dictionary<ArrayList, CacheSegmentType> _keysAdded = new();
        /// <summary>
        /// Ids of items changed through ClearCachedItem, excluding the system item types; the set
        /// drops duplicates, and AddCacheMessage reports its contents.
        /// </summary>
        private readonly HashSet<string> _idsModified = new();

        public BaseCache(ICacheManager cacheManager, IInnovatorServerConfig serverConfig,
            ISessionI18nProvider sessionI18NProvider, ILogger<BaseCache> logger, ICacheDependencies cacheDependencies)
        {
            _cacheManager = cacheManager;
            _serverConfig = serverConfig;
            _sessionI18NProvider = sessionI18NProvider;
            _logger = logger;
            _dependencies = cacheDependencies;
        }

        public ItemCache GetDatabaseCache(CacheSegmentType cacheSegmentType)
        {
            return _cacheManager.GetCacheSegment(cacheSegmentType);
        }

        /// <summary>
        /// The key goes through CacheHelper.AddLangCd2Keys before both the lookup and the store, so
        /// the same language-adjusted key is used for both. Whatever fcn returns, including null,
        /// is cached.
        /// </summary>
        public T CacheDriver<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable
        {
            var segmentType = this.GetCacheSegmentType<T>();
            var itemCache = this.GetDatabaseCache(segmentType);

            CacheHelper.AddLangCd2Keys(key, _sessionI18NProvider);
            if (TryGetCacheItem(itemCache, key, out T value))
            {
                return value;
            }

            value = fcn(key);
            this.AddCacheItem(key, value, itemCache, segmentType);

            return value;
        }

        /// <summary>
        /// Hits are copied into the result first, and all misses go to fcn in a single call. Only
        /// the pairs fcn returns are cached and returned, so a key fcn leaves out is missing from
        /// the result. fcn is called even when every key was a hit and the list is empty.
        /// </summary>
        public IDictionary<ArrayList, T> CacheDriver<T>(IEnumerable<ArrayList> keys,
            GetCacheableValuesForCache<T> fcn) where T : ICacheable
        {
            var segmentType = this.GetCacheSegmentType<T>();
            var itemCache = this.GetDatabaseCache(segmentType);

            var dict = new Dictionary<ArrayList, T>();
            var keysForRetrieve = new List<ArrayList>();

            foreach (var key in keys)
            {
                CacheHelper.AddLangCd2Keys(key, _sessionI18NProvider);
                if (TryGetCacheItem(itemCache, key, out T value))
                {
                    dict[key] = value;
                    continue;
                }

                keysForRetrieve.Add(key);
            }

            foreach (var kv in fcn(keysForRetrieve))
            {
                this.AddCacheItem(kv.Key, kv.Value, itemCache, segmentType);
                dict[kv.Key] = kv.Value;
            }

            return dict;
        }

        /// <summary>
        /// ContainsKey is checked before GetItem, so a cached null still counts as a hit. The cast
        /// throws if the stored object is not a T.
        /// </summary>
        private static bool TryGetCacheItem<T>(ItemCache itemCache, ArrayList key, out T value)
        {
            if (itemCache.ContainsKey(key))
            {
                value = (T) itemCache.GetItem(key);
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// The segment comes from the registered dependency for T. An unregistered type throws
        /// NotSupportedException instead of falling back to a default segment.
        /// </summary>
        protected CacheSegmentType GetCacheSegmentType<T>()
        {
            var cachedObjectType = typeof(T);
            var cacheSegmentType = _dependencies.GetSegmentType(cachedObjectType);
            if (cacheSegmentType == null)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                    "the type {0} are not registered to use some segment",
                    cachedObjectType));
            }

            return cacheSegmentType.Value;
        }

        /// <summary>
        /// Unlike CacheDriver, a cached null is treated as a miss and fcn runs again. A null from
        /// fcn is returned as default without being stored, so failed lookups are never cached.
        /// </summary>
        public T CacheDriverNotNull<T>(ArrayList key, GetCacheableValueForCache<T> fcn) where T : ICacheable
        {
            var segmentType = this.GetCacheSegmentType<T>();
            var itemCache = this.GetDatabaseCache(segmentType);

            CacheHelper.AddLangCd2Keys(key, _sessionI18NProvider);
            if (TryGetCacheItem(itemCache, key, out T cachedObj) && cachedObj != null)
            {
                return cachedObj;
            }

            var obj = fcn(key);
            if (obj == null)
            {
                return default;
            }

            this.AddCacheItem(key, obj, itemCache, segmentType);

            return obj;
        }

        /// <summary>
        /// Values that are XmlNode are logged with the destructuring placeholder; other values use
        /// plain formatting. The log message is only built when Debug is enabled.
        /// </summary>
        private void AddCacheItem<T>(ArrayList key, T value, ItemCache itemCache, CacheSegmentType segmentType)
        {
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug(value is XmlNode ? "cacheDriver: key: {key}, value: {@value}" : "cacheDriver: key: {key}, value: {value}", itemCache.DescribeKey(key), value);
            }

            itemCache.SetItem(key, value);
            // Dictionary.Add is used here rather than the indexer, so each key instance is
            // recorded once, together with its segment.
            _keysAdded.Add(key, segmentType);
        }

        public ICacheInvalidationBroker GetDatabaseCacheInvalidationBroker(CacheSegmentType cacheSegmentType)
        {
            return _cacheManager.GetCacheInvalidationBroker(cacheSegmentType);
        }

        /// <summary>
        /// Invalidates every distinct segment named by any registered dependency. The debug line is
        /// written once per segment.
        /// </summary>
        public void ClearAllServerCaches()
        {
            foreach (var cacheSegmentType in _dependencies.GetCacheSegmentTypeList())
            {
                _logger.LogDebug(nameof(ClearAllServerCaches));
                this.GetDatabaseCacheInvalidationBroker(cacheSegmentType).Invalidate();
            }
        }

        /// <summary>
        /// Segments are looked up once each and kept in a local map while the recorded keys are
        /// removed. Both tracking sets are then cleared, so a second call does nothing.
        /// </summary>
        public void RollBackAllServerCaches()
        {
            int count = _keysAdded.Count;
            if (count == 0)
                return;

            _logger.LogDebug("RollBackAllServerCaches: {Keys}", count);

            var cacheSegmentTypes = new Dictionary<CacheSegmentType, ItemCache>();
            foreach (var keyValuePair in _keysAdded)
            {
                if (!cacheSegmentTypes.ContainsKey(keyValuePair.Value))
                {
                    cacheSegmentTypes.Add(keyValuePair.Value, GetDatabaseCache(keyValuePair.Value));
                }

                cacheSegmentTypes[keyValuePair.Value].Remove(keyValuePair.Key);
            }

            this._keysAdded.Clear();
            this._idsModified.Clear();
        }

        public void ClearCachedItemById(string itemTypeName, string id)
        {
            ClearCachedItemById(itemTypeName, id, null);
        }

        /// <summary>
        /// An empty or null type name throws before anything is logged. No polymorphic names are
        /// passed on, so only itemTypeName itself is checked against dependencies.
        /// </summary>
        public void ClearCachedItemById(string itemTypeName, string id, string comment)
        {
            if (string.IsNullOrEmpty(itemTypeName))
            {
                throw new ArgumentNullException(nameof(itemTypeName));
            }

            if (comment == null)
            {
                comment = string.Format(
                  CultureInfo.InvariantCulture, "ClearCachedItem: {0}", (object)itemTypeName);
            }

            _logger.LogDebug("comment: {Comment}, id: {Id}", comment, id);


            ClearCachedItem(itemTypeName, new[] { id }, null);
        }

        /// <summary>
        /// An id list that is null or empty adds nothing to _idsModified, but dependent entries are
        /// still invalidated by region id.
        /// </summary>
        public void ClearCachedItem(string itemTypeName, IReadOnlyCollection<string> idList,
            IReadOnlyCollection<string> affectedPolymorphics)
        {
            if (idList != null && idList.Count > 0)
            {
                // Ignore system item types
                if (itemTypeName != "ActiveUser" && itemTypeName != "ObjectInfo"
                                                 && itemTypeName != "FunctionProtectionToken" &&
                                                 itemTypeName != "IdentityListInfo")
                {
                    _idsModified.UnionWith(idList);
                }
            }

            // The names checked against dependencies are the polymorphic names followed by
            // itemTypeName itself.
            var affectedItemTypeNames = new List<string>();
            if (affectedPolymorphics != null)
            {
                affectedItemTypeNames.AddRange(affectedPolymorphics);
            }

            affectedItemTypeNames.Add(itemTypeName);

            // If no registered cacheable depends on any of these names, nothing is invalidated.
            if (_dependencies.HasDependence(affectedItemTypeNames))
            {
                var relatedIds = new List<string>();
                    
                var names = _dependencies.GetICacheableList(affectedItemTypeNames);

                // Region ids of the matching dependencies are invalidated along with the item ids.
                // For example, idList {A} and matches with region ids "R1" and "" give relatedIds
                // {A, R1}.
                var ids = names.Where(dependency => !string.IsNullOrEmpty(dependency.ItemTypeRegion.RegionId))
                    .Select(dependency => dependency.ItemTypeRegion.RegionId).ToList();

                if (idList != null)
                {
                    relatedIds.AddRange(idList);
                }
                relatedIds.AddRange(ids);

                // With a null idList and no region ids, the broker is not called.
                if (relatedIds.Any())
                {
                    // Each distinct segment among the matches is invalidated once, using the whole
                    // relatedIds list.
                    foreach (var cacheSegmentType in names.Select(dependency => dependency.CacheSegmentType)
                        .Distinct().ToList())
                    {
                        _logger.LogDebug(
                            "ClearCachedItem: itemTypeName: {ItemTypeName}, cacheSegmentType: {CacheSegmentType}, relatedIds: {RelatedIds}",
                            VeracodeHelper.SanitizeString(itemTypeName),
                            VeracodeHelper.SanitizeString(cacheSegmentType.ToString()),
                            VeracodeHelper.SanitizeString(string.Join(",", relatedIds)));
                        GetDatabaseCacheInvalidationBroker(cacheSegmentType).Invalidate(itemTypeName, relatedIds);
                    }
                }
            }
        }

        /// <summary>
        /// The add_cache_messages parameter defaults to "true" and is compared with binary,
        /// case-sensitive comparison. Any other value, including "True", turns the message off.
        /// </summary>
        public void AddCacheMessage(XmlDocument responseDom)
        {
            if (Operators.CompareString(
                    Conversions.ToString(_serverConfig.GetOperatingParameter("add_cache_messages", "true")), "true",
                    false) == 0)
            {
                if (_idsModified.Count == 0)
                    return;

                // A response whose root is not a SOAP Envelope with a Body, in the SOAP namespace
                // or in no namespace, gets no message.
                if (responseDom != null && responseDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]") == null)
                    return;

                // The ids are joined with "|", so {a, b} becomes "a|b". The set is not cleared
                // here; RollBackAllServerCaches clears it.
                string message = string.Join("|", _idsModified);

                Soap.SetMessage(responseDom, "ids_modified", message);
            }
        }
    }
}
