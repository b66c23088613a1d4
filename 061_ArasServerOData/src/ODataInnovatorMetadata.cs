/*
 * Answers the OData layer's questions about Innovator item types: whether a type is versionable or
 * polymorphic, which properties, extended properties and relationships it has, and which item type
 * an item-valued property points to. Item types are read from the item type cache, properties from
 * the property cache, extended ("xp-") properties from the extended property source, and
 * relationship types from the relationship type cache. Each name set or property map is built on
 * first request for an item type name and kept in a per-instance dictionary that is never cleared.
 * A failed name lookup is rethrown as ItemNotFoundException with the name in its message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using PropertyInfo = Aras.Server.Core.PropertyInfo;

namespace Aras.Server.OData
{
    /// <summary>
    /// One instance holds its own caches, so results stay fixed for the instance's lifetime even if
    /// the underlying caches change.
    /// </summary>
    internal class ODataInnovatorMetadata : IODataMetadata
    {
        private readonly IXProperties _xProperties;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheProperties _cacheProperties;
        private readonly ICacheRelationshipType _cacheRelationshipType;
        /// <summary>
        /// Keyed by the item type name exactly as passed, with the default case-sensitive comparer,
        /// so "Part" and "part" get separate entries. Holds names of Item-typed own and extended
        /// properties, without "id".
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _itemPropertiesNames = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Own property names that have no LangCode and are not FilterList.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _allPropertiesNames = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Extended property names, filtered the same way as the own property names.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _allXPropertiesNames = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Union of the two sets above for the same item type name.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _allAndXPropertiesNames = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Property name to InnovatorPropertyInfo, covering own and extended properties.
        /// </summary>
        private readonly Dictionary<string, IDictionary<string, InnovatorPropertyInfo>> _allProperties = new Dictionary<string, IDictionary<string, InnovatorPropertyInfo>>();
        /// <summary>
        /// Union of item property names and relationship names.
        /// GetAllPropertiesAndRelationshipsNamesForItemType has no entry here and rebuilds its set
        /// each call.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _itemPropertiesAndRelationshipsNames = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, HashSet<string>> _relationshipsNames = new Dictionary<string, HashSet<string>>();
        
        public ODataInnovatorMetadata(ICacheItemType cacheItemType, ICacheProperties cacheProperties, ICacheRelationshipType cacheRelationshipType, IXProperties xProperties)
        {
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _cacheRelationshipType = cacheRelationshipType;
            _xProperties = xProperties;
        }
        
        /// <summary>
        /// GetItemType signals an unknown name by throwing, which is converted to
        /// ItemNotFoundException so callers handle a single exception type.
        /// </summary>
        public bool IsItemTypeVersionable(string itemTypeName)
        {
            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found",
                        itemTypeName));
            }

            return itemType.IsVersionable;
        }

        /// <summary>
        /// Returns the name of the item type that an Item-typed property references, or null for
        /// "id" and for properties of any other data type. An unknown item type or property raises
        /// ItemNotFoundException.
        /// </summary>
        public string GetTypeOfRelatedItem(string itemTypeName, string propertyName)
        {
            // "id" is matched in any letter case and yields null without looking up the item type,
            // so this check must stay ahead of the lookup.
            if (propertyName.Equals("id", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found",
                        itemTypeName));
            }

            PropertyInfo property;
            // Names with the "xp-" prefix are looked up among the allowed extended properties, and
            // the match is an ordinal, case-sensitive comparison. Regular properties go through
            // the property cache, which answers null for a property the item type lacks; that (or
            // its ItemNotFoundException) is thrown here with the item type name added.
            if (propertyName.StartsWith("xp-", StringComparison.Ordinal))
            {
                property = _xProperties.GetAllowedXProperties(itemType.Id, true)
                    .FirstOrDefault(x => x.Name.Equals(propertyName));

                if (property == null)
                {
                    throw new ItemNotFoundException(
                            string.Format(CultureInfo.InvariantCulture, "Property '{0}' of '{1}' itemtype not found",
                                propertyName, itemTypeName));
                }
            }
            else
            {
                try
                {
                    property = _cacheProperties.GetPropertyInfo(itemType.Id, propertyName) ?? throw new ItemNotFoundException(propertyName);
                }
                catch (ItemNotFoundException)
                {
                    throw new ItemNotFoundException(
                            string.Format(CultureInfo.InvariantCulture, "Property '{0}' of '{1}' itemtype not found",
                                propertyName, itemTypeName));
                }
            }
            

            // The property's DataSource holds the referenced item type's id. For a property of
            // type Item whose DataSource is some item type id, the lookup by Id returns that type
            // and its Name is the result.
            if (property.DataType == InnovatorDataType.Item)
            {
                // This lookup is not wrapped, so whatever GetItemType throws for an unknown id
                // reaches the caller unchanged.
                var referencedItemType = _cacheItemType.GetItemType(CriteriaType.Id, property.DataSource);
                return referencedItemType.Name;
            }

            return null;
        }

        /// <summary>
        /// Uses TryGetItemType, which signals a miss with null rather than an exception, and turns
        /// that null into ItemNotFoundException.
        /// </summary>
        public string GetItemTypeNameById(string itemtypeId)
        {
            var itemType = _cacheItemType.TryGetItemType(CriteriaType.Id, itemtypeId);

            if (itemType == null)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type with id '{0}' not found",
                        itemtypeId));
            }

            return itemType.Name;
        }

        /// <summary>
        /// True only when the item type's ImplementationType is Polymorphic.
        /// </summary>
        public bool IsPolymorphic(string itemTypeName)
        {
            var itemType = _cacheItemType.TryGetItemType(CriteriaType.Name, itemTypeName);

            if (itemType == null)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            return itemType.ImplementationType == ImplementationType.Polymorphic;
        }

        /// <summary>
        /// Callers receive the cached set object itself, so any change they make to it is seen by
        /// later calls for the same name.
        /// </summary>
        public HashSet<string> GetRelationshipsNamesForItemType(string itemTypeName)
        {
            if (_relationshipsNames.TryGetValue(itemTypeName, out var relationshipsNames))
            {
                return relationshipsNames;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            // Collects the ItemTypeName of every relationship type returned for this item type.
            // Converting to a set drops duplicate names.
            var result = _cacheRelationshipType
                .GetRelTypesList(itemType.Id, false)
                .Select(x => x.ItemTypeName).ToHashSet();

            _relationshipsNames.Add(itemTypeName, result);

            return result;
        }

        public HashSet<string> GetItemPropertiesNamesForItemType(string itemTypeName)
        {
            if (_itemPropertiesNames.TryGetValue(itemTypeName, out var propertyNames))
            {
                return propertyNames;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            // Keeps only Item-typed extended properties. Here "id" is excluded with an ordinal,
            // case-sensitive comparison, unlike the case-insensitive check in
            // GetTypeOfRelatedItem.
            var allowedXProperties = _xProperties
                .GetAllowedXProperties(itemType.Id, true)
                .Where(property => property.DataType == InnovatorDataType.Item && !property.Name.Equals("id"))
                .Select(x => x.Name)
                .ToArray();

            // The item type's own Item-typed properties from the property cache, with "id"
            // excluded in the same way.
            var itemTypeXProps = _cacheProperties
                .GetPropertiesList(itemType.Id)
                .Where(property => property.DataType == InnovatorDataType.Item && !property.Name.Equals("id"))
                .Select(x => x.Name)
                .ToArray();

            // Own names come first and extended names second. ToHashSet keeps one copy of any name
            // that appears in both.
            var joinedProps = itemTypeXProps.Concat(allowedXProperties);
            
            propertyNames = joinedProps.ToHashSet();
            _itemPropertiesNames.Add(itemTypeName, propertyNames);
                
            return propertyNames;
        }

        public HashSet<string> GetPropertiesNamesForItemType(string itemTypeName)
        {
            if (_allPropertiesNames.TryGetValue(itemTypeName, out var propertyNames))
            {
                return propertyNames;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            // Properties that carry a LangCode, and FilterList properties, are left out of the
            // set.
            propertyNames = _cacheProperties
                .GetPropertiesList(itemType.Id)
                .Where(x => string.IsNullOrEmpty(x.LangCode) && x.DataType != InnovatorDataType.FilterList)
                .Select(x => x.Name).ToHashSet();

            _allPropertiesNames.Add(itemTypeName, propertyNames);

            return propertyNames;
        }

        public HashSet<string> GetXPropertiesNamesForItemType(string itemTypeName)
        {
            if (_allXPropertiesNames.TryGetValue(itemTypeName, out var propertyNames))
            {
                return propertyNames;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            // Same filter as the own-property names, applied to the allowed extended properties.
            propertyNames = _xProperties
                .GetAllowedXProperties(itemType.Id, true)
                .Where(x => string.IsNullOrEmpty(x.LangCode) && x.DataType != InnovatorDataType.FilterList)
                .Select(x => x.Name).ToHashSet();

            _allXPropertiesNames.Add(itemTypeName, propertyNames);

            return propertyNames;
        }

        public HashSet<string> GetPropertiesAndXPropertiesNamesForItemType(string itemTypeName)
        {
            if (_allAndXPropertiesNames.TryGetValue(itemTypeName, out var propertyNames))
            {
                return propertyNames;
            }

            // Calling both single-source methods also fills their own caches as a side effect.
            propertyNames = GetPropertiesNamesForItemType(itemTypeName)
                .Concat(GetXPropertiesNamesForItemType(itemTypeName)).ToHashSet();

            _allAndXPropertiesNames.Add(itemTypeName, propertyNames);

            return propertyNames;
        }

        public HashSet<string> GetAllPropertiesAndRelationshipsNamesForItemType(string itemTypeName)
        {
            // Builds a fresh set on every call from the three cached sets, so changing the result
            // does not affect any cache.
            return GetPropertiesNamesForItemType(itemTypeName)
                .Concat(GetXPropertiesNamesForItemType(itemTypeName))
                .Concat(GetRelationshipsNamesForItemType(itemTypeName)).ToHashSet();
        }

        /// <summary>
        /// Builds a name-keyed map of own and extended properties, with the same LangCode and
        /// FilterList filter as the name sets, recording each property's data type and, for Item
        /// properties, the referenced item type name.
        /// </summary>
        public IDictionary<string, InnovatorPropertyInfo> GetPropertiesForItemType(string itemTypeName)
        {
            if (_allProperties.TryGetValue(itemTypeName, out var propertyInfos))
            {
                return propertyInfos;
            }

            ItemTypeInfo itemType;
            try
            {
                itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            }
            catch (ItemTypeNotFoundException)
            {
                throw new ItemNotFoundException(
                    string.Format(CultureInfo.InvariantCulture, "Item Type '{0}' not found", itemTypeName));
            }

            // Extended properties are appended after the own properties before filtering.
            var xProperties = _xProperties.GetAllowedXProperties(itemType.Id, true);

            propertyInfos = _cacheProperties
                .GetPropertiesList(itemType.Id).Concat(xProperties)
                .Where(x => string.IsNullOrEmpty(x.LangCode) && x.DataType != InnovatorDataType.FilterList)
                .Select(x =>
                {
                    // "id" in any case is reported as a String property, whatever data type it is
                    // stored with.
                    if (x.Name.Equals("id", StringComparison.OrdinalIgnoreCase))
                    {
                        return new InnovatorPropertyInfo(x.Name, InnovatorDataType.String);
                    }

                    // An Item property with an empty DataSource gets a null item type name.
                    // Otherwise the id is resolved through GetItemTypeNameById, which throws
                    // ItemNotFoundException if the id is unknown.
                    return x.DataType != InnovatorDataType.Item
                        ? new InnovatorPropertyInfo(x.Name, x.DataType)
                        : new InnovatorPropertyInfo(x.Name, x.DataType, !string.IsNullOrEmpty(x.DataSource) ? GetItemTypeNameById(x.DataSource) : null);
                }).ToDictionary(x => x.Name);

            // The map is stored only after a complete build, so a call that fails part-way leaves
            // no partial entry behind.
            _allProperties.Add(itemTypeName, propertyInfos);

            return propertyInfos;
        }

        public HashSet<string> GetItemPropertiesAndRelationshipsNamesForItemType(string itemTypeName)
        {
            if (_itemPropertiesAndRelationshipsNames.TryGetValue(itemTypeName, out var relationshipsAndPropertiesNames))
            {
                return relationshipsAndPropertiesNames;
            }

            // Combines the Item-typed property names with the relationship names, reusing and
            // filling both of their caches.
            relationshipsAndPropertiesNames = GetItemPropertiesNamesForItemType(itemTypeName)
                .Concat(GetRelationshipsNamesForItemType(itemTypeName)).ToHashSet();

            _itemPropertiesAndRelationshipsNames.Add(itemTypeName, relationshipsAndPropertiesNames);

            return relationshipsAndPropertiesNames;
        }

        /// <summary>
        /// Returns the relationship name unchanged. itemNode is not read.
        /// </summary>
        public string GetDisplayNameForRelationship(string relationshipName, XmlNode itemNode)
        {
            return relationshipName;
        }

        /// <summary>
        /// Reports false for every method name.
        /// </summary>
        public bool IsParameterlessMethod(string methodName)
        {
            return false;
        }
    }
}
