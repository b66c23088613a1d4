using System;
using System.Collections;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>
    /// The cached definition of one item type, filled from its ItemType row and relationships.
    /// </summary>
    [Serializable]
    public class ItemTypeInfo : ICacheable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        /// <summary>The name of the table holding the instances.</summary>
        public string InstanceData { get; set; }
        public ImplementationType ImplementationType { get; set; }
        public bool IsVersionable { get; set; }
        public string VersioningDisciplineType { get; set; }
        public string Revisions { get; set; }
        public bool IsRelationship { get; set; }
        public bool UseSrcAccess { get; set; }
        public string SourceIdIfRelationship { get; set; }
        public string DefaultPermissionId { get; set; }
        public string OpenIcon { get; set; }
        public ClassStructure ClassStructure { get; set; }
        /// <summary>Its items exist only under a source item.</summary>
        public bool IsDependent { get; set; }
        public bool EnforceDiscovery { get; set; }
        public bool HideItemTypeInstancesInWhereUsedAndStructure { get; set; }
        /// <summary>For a polymorphic type, the ids of the types it joins.</summary>
        public string[] MorphaeRelatedIds { get; set; } = [];
        /// <summary>The ids of the polymorphic types this type is joined into.</summary>
        public string[] MorphaeSourceIds { get; set; } = [];
        /// <summary>The ids an item property pointing at this type may name as data source.</summary>
        public string[] PossibleIDsInPropertyDataSource { get; set; } = [];
        public LifeCycleMapIdList LCMapIDs { get; set; } = new LifeCycleMapIdList();

        /// <summary>A relationship type whose items take their access from the source item.</summary>
        public bool IsRelationshipAndUseSrcAccess => IsRelationship && UseSrcAccess;

        public string GetLabelForDisplay() => string.IsNullOrEmpty(Label) ? Name : Label;

        /// <summary>The table of this type's items in that database.</summary>
        public string TableName(IInnovatorDatabase database) => database.GetTableName(this);

        /// <summary>An item type's keyed name is its name.</summary>
        public string KeyedName => Name;

        /// <summary>The named property of this type, or null.</summary>
        public PropertyInfo GetProperty(ICacheProperties cacheProperties, string propertyName) => cacheProperties.GetPropertyInfo(Id, propertyName);

        public PropertiesList GetProperties(ICacheProperties cacheProperties) => cacheProperties.GetPropertiesList(Id);

        /// <summary>The bracketed names of the properties that are columns of the item type's table, comma-separated.</summary>
        public string GetPropertyNamesForSelectAll(ICacheProperties cacheProperties) =>
            string.Join(",", GetProperties(cacheProperties).Where(p => p.CanBeSelectedFromDatabase).Select(p => "[" + p.Name + "]"));

        public static ArrayList GetKey(string itemTypeId) => new ArrayList(2) { "GetItemTypeFromCache", itemTypeId };

        public static CacheItemTypeRegion GetItemTypeDependencies() =>
            new CacheItemTypeRegion(["ItemType", "Morphae", "ItemType Life Cycle", "RelationshipType"]);

        public string[] GetGuidsItemDependsOn() => [Id];
    }
}
