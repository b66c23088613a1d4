/*
 * Finds the first parent item that references a given item id. It reports the parent's type name,
 * its keyed name and the referencing property name, or null when nothing matches. It walks the
 * (type name, id) pairs of ItemsWhereCheckedItemUsed in order and looks up each type in
 * ItemTypesWhereItemCanBeUsed. It then loads that row through GetDetailsForItem and compares each
 * candidate property value with the id. The first match ends the search, so later pairs are not
 * loaded.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal.ObjectModel;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;

using ActionAbstractions = Aras.Server.WhereUsed.Abstractions.Internal.Helpers;
using DataAccessAbstractions = Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

namespace Aras.Server.WhereUsed.Helpers
{
    internal sealed class GetDetailsForFirstItemUsageHandler
        : IActionHandler<ActionAbstractions.GetDetailsForFirstItemUsage,
            (string parentItemTypeName, string parentItemKeyedName, string parentPropName)?>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetDetailsForFirstItemUsageHandler(
            IActionProcessor _actionProcessor)
        {
            this._actionProcessor = _actionProcessor;
        }

        public (string parentItemTypeName, string parentItemKeyedName, string parentPropName)? Invoke(
            ActionAbstractions.GetDetailsForFirstItemUsage action)
        {
            string itemId = action.ItemId;
            Dictionary<string, ItemTypeForUsageCheck> itemTypesWhereItemCanBeUsed
                = action.ItemTypesWhereItemCanBeUsed;
            foreach ((string itemTypeName, string itemTypeId) in action.ItemsWhereCheckedItemUsed)
            {
                // A type name that is not a key of the dictionary makes this indexer throw
                // KeyNotFoundException.
                ItemTypeForUsageCheck typeDetails = itemTypesWhereItemCanBeUsed[itemTypeName];
                IList<ItemPropertyForUsageCheck> propList = typeDetails.Props;
                // There is one data-access call per pair, so the number of queries grows with the
                // pairs visited before a match.
                ItemObject foundItem = _actionProcessor
                    .Process(new DataAccessAbstractions.GetDetailsForItem(typeDetails, itemTypeId));

                for (int i = 0; i < propList.Count; ++i)
                {
                    // The comparison is ordinal, so ids must match exactly, including case. A null
                    // property value does not match a non-null id.
                    if (string.Equals(itemId, foundItem.Property<string>(propList[i].Name).Value, System.StringComparison.Ordinal))
                    {
                        return (
                            parentItemTypeName: itemTypeName,
                            parentItemKeyedName: foundItem.Property<string>("keyed_name").Value,
                            parentPropName: propList[i].Name
                        );
                    }
                }
            }
            // Reached when the pair list is empty or no property of any loaded row holds the id.
            return null;
        }
    }
}
