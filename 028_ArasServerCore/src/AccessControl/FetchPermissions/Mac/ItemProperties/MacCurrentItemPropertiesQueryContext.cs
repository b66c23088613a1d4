/*
 * Holds the inputs for a property query on the current item: a map from property name to Type, the
 * item type, and the item IDs to read.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemProperties
{
    internal class MacCurrentItemPropertiesQueryContext
    {
        public IReadOnlyDictionary<string, Type> CurrentItemProperties { get; }

        public ItemTypeInfo ItemType { get; }

        public IEnumerable<string> IdList { get; }

        public MacCurrentItemPropertiesQueryContext(IReadOnlyDictionary<string, Type> currentItemProperties, ItemTypeInfo itemType, IEnumerable<string> idList)
        {
            CurrentItemProperties = currentItemProperties;
            ItemType = itemType;
            IdList = idList;
        }
    }
}
