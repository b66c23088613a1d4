using System;

namespace Aras.Server.Core
{
    /// <summary>The cached definition of one relationship type.</summary>
    [Serializable]
    public class RelationshipTypeInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        /// <summary>The source item type id; null when the type applies to every source.</summary>
        public string SourceId { get; set; }
        public string RelatedId { get; set; }
        /// <summary>The id of the item type that holds the relationship items.</summary>
        public string RelationshipId { get; set; }
        public string ItemTypeName { get; set; }
        public string ParentItemTypeName { get; set; }
        public string RelatedItemTypeName { get; set; }
        public string InstanceData { get; set; }
        public string GridView { get; set; }
        public bool HideInAll { get; set; }
        public int? SortOrder { get; set; }
        public bool UseSrcAccess { get; set; }

        public static CacheItemTypeRegion GetItemTypeDependencies() => RelationshipTypesInfo.GetItemTypeDependencies();
    }
}
