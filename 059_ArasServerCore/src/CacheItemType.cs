/*
 * Resolves ItemTypeInfo by name or id through the cache. A name is first mapped to an id through a
 * cached ItemTypeIdInfo, and the info itself is cached under an id-based key, so lookups by name
 * and by id share one entry. The public overloads differ only in whether a missing type throws and
 * whether a null result is cached. doCacheNullValue selects the base cache's CacheDriver, which
 * stores nulls, over CacheDriverNotNull, which does not.
 */
using System;
using System.Collections;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    [CacheDependency(CacheSegmentType.Item, typeof(ItemTypeInfo), nameof(ItemTypeInfo.GetItemTypeDependencies))]
    [CacheDependency(CacheSegmentType.Item, typeof(ItemTypeIdInfo), nameof(ItemTypeIdInfo.GetItemTypeDependencies))]
    internal class CacheItemType : ICacheItemType
    {
        private readonly IBaseCache _baseCache;
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly ISessionI18nProvider _sessionI18NProvider;


        public CacheItemType(IBaseCache baseCache, ICacheRelationshipType cacheRelationshipType, IDatabase database,
            IErrorLookup errorLookup, ISessionI18nProvider sessionI18NProvider)
        {
            _baseCache = baseCache;
            _cacheRelationshipType = cacheRelationshipType;
            _database = database;
            _errorLookup = errorLookup;
            _sessionI18NProvider = sessionI18NProvider;
        }

        /// <summary>
        /// The type attribute takes precedence over typeId. For example, an Item element with type
        /// "Part" is looked up by name "Part", and one with neither attribute throws.
        /// </summary>
        public ItemTypeInfo GetItemType(XmlElement item)
        {
            var criteria = item.GetAttribute("type");

            CriteriaType criteriaType;
            if (!string.IsNullOrEmpty(criteria))
            {
                criteriaType = CriteriaType.Name;
            }
            else
            {
                criteria = item.GetAttribute("typeId");
                if (!string.IsNullOrEmpty(criteria))
                {
                    criteriaType = CriteriaType.Id;
                }
                else
                {
                    throw NeitherTypeNorTypeIdIsSpecifiedException.Create(_errorLookup, new FailedItemDetails(item));
                }
            }

            return this.GetItemTypeFromCache_Implementation(criteriaType, criteria, true, item, false);
        }

        public ItemTypeInfo GetItemType(CriteriaType criteriaType, string criteria)
        {
            return this.GetItemTypeFromCache_Implementation(criteriaType, criteria, true, null, false);
        }

        public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria)
        {
            return this.GetItemTypeFromCache_Implementation(criteriaType, criteria, false, null, false);
        }

        public ItemTypeInfo TryGetItemType(CriteriaType criteriaType, string criteria, bool doCacheNullValue)
        {
            return this.GetItemTypeFromCache_Implementation(criteriaType, criteria, false, null, doCacheNullValue);
        }

        /// <summary>
        /// Checks run in a fixed order: a null criteria throws ArgumentNullException, an empty one
        /// throws ItemTypeNotFoundException even from the Try variants, and any other criteria type
        /// is out of range.
        /// </summary>
        private ItemTypeInfo GetItemTypeFromCache_Implementation(CriteriaType criteriaType, string criteria,
            bool throwExceptionIfNotFound, XmlElement contextItem, bool doCacheNullValue)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            if (criteria == string.Empty)
            {
                throw ItemTypeNotFoundException.Create(_errorLookup, criteriaType, criteria, contextItem);
            }

            if (criteriaType != CriteriaType.Name && criteriaType != CriteriaType.Id)
            {
                throw new ArgumentOutOfRangeException(nameof(criteriaType));
            }

            string itemTypeId;
            if (criteriaType == CriteriaType.Id)
            {
                itemTypeId = criteria;
            }
            else
            {
                if (doCacheNullValue)
                {
                    // we cannot work with criteria as a key directly because if specified criteria is ID
                    // but non-existing item type ID then below we will create the instance of ItemTypeInfo
                    // class representing non-existing item type which will break non-existing (yet) proper
                    // Item Type lookup by ID so we must use a key ID-based of what is in fact returned i.e. ItemTypeInfo instance

                    throw new NotSupportedException("The ability to cache Null values by Name criteria is not supported.");
                }

                // An unknown name yields a null id, which skips the cache lookup and leaves the
                // result null.
                itemTypeId = GetItemTypeId(criteria);
            }

            ItemTypeInfo itemTypeInfo = null;
            if (itemTypeId != null)
            {
                // Try to get itemtype from cache by this key

                var cacheDriverTheFcn = doCacheNullValue ? new Func<ArrayList, GetCacheableValueForCache<ItemTypeInfo>, ItemTypeInfo>(_baseCache.CacheDriver<ItemTypeInfo>)
                                                         : new Func<ArrayList, GetCacheableValueForCache<ItemTypeInfo>, ItemTypeInfo>(_baseCache.CacheDriverNotNull<ItemTypeInfo>);


                itemTypeInfo = cacheDriverTheFcn(
                    ItemTypeInfo.GetKey(itemTypeId),
                    list => ItemTypeInfoCreator.GetInstance(itemTypeId, this, _cacheRelationshipType, _database.InnDatabase, _sessionI18NProvider.GetSessionI18nContext())
                );


            }

            // The Try variants return null here instead of throwing.
            if (throwExceptionIfNotFound && itemTypeInfo == null)
            {
                throw ItemTypeNotFoundException.Create(_errorLookup, criteriaType, criteria, contextItem);
            }

            return itemTypeInfo;
        }

        public string GetItemTypeId(string name)
        {
            // Uses CacheDriverNotNull, so an unknown name is looked up again on every call rather
            // than cached as missing.
            var itemTypeIdInfo = _baseCache.CacheDriverNotNull<ItemTypeIdInfo>(
                ItemTypeIdInfo.GetKey(name),
                    list => ItemTypeIdInfo.GetInstance(name, _database.InnDatabase)
            );

            return itemTypeIdInfo?.Value;
        }
    }
}
