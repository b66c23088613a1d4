/*
 * Carries the item ids, the xProperties to read and the item type into FetchXPropertiesByItemId,
 * which returns empty without querying when either sequence is empty.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty
{
    internal class XPropertiesByItemIdQueryContext
    {
        public IEnumerable<string> ItemIds { get; }
        public IEnumerable<AllowedXProperty> MetadataXProperties { get; }
        public ItemTypeInfo ItemType { get; }

        public XPropertiesByItemIdQueryContext(
            IEnumerable<string> itemIds,
            IEnumerable<AllowedXProperty> metadataXProperties,
            ItemTypeInfo itemType)
        {
            ItemIds = itemIds;
            MetadataXProperties = metadataXProperties;
            ItemType = itemType;
        }
    }
}
