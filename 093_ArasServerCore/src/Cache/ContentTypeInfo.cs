using System;
using System.Collections;

namespace Aras.Server.Core
{
    /// <summary>
    /// The cached definition of one content type, keyed by the item type its documents are stored
    /// as; a change to any content type metadata drops it.
    /// </summary>
    [Serializable]
    public partial class ContentTypeInfo : ICacheable
    {
        internal const string RegionId = "ContentTypeInfo";

        public string Id { get; set; }

        public string LinkedItemTypeId { get; set; }

        public ItemTypeInfo GetLinkedItemType(ICacheItemType cacheItemType) => cacheItemType.GetItemType(CriteriaType.Id, LinkedItemTypeId);

        public static ArrayList GetKey(string linkedItemTypeId) => new ArrayList(2) { "ContentTypeInfo", linkedItemTypeId };

        public static CacheItemTypeRegion GetItemTypeDependencies() =>
            new CacheItemTypeRegion(["cmf_ContentType", "cmf_ElementType", "cmf_PropertyType", "cmf_ElementBinding", "cmf_PropertyBinding"], RegionId);

        public string[] GetGuidsItemDependsOn() => [RegionId, Id, LinkedItemTypeId];
    }
}
