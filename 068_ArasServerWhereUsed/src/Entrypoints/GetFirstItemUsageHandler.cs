/*
 * Finds the first usage of an item that is not itself being deleted, returning the using item's
 * name, id and item type id, or null when there is none. It first asks which item types can
 * reference the checked type. It then walks the batches of referencing items, dropping any whose
 * id is a key of ItemsToDeleteIDs. Each filtered batch goes to a details lookup until one yields a
 * non-null result.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

namespace Aras.Server.WhereUsed.Entrypoints
{
    internal sealed class GetFirstItemUsageHandler : IActionHandler<GetFirstItemUsage, (string itemName, string itemId, string itemTypeId)?>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetFirstItemUsageHandler(IActionProcessor _actionProcessor)
        {
            this._actionProcessor = _actionProcessor;
        }

        public (string itemName, string itemId, string itemTypeId)? Invoke(GetFirstItemUsage action)
        {
            ItemTypeInfo typeToCheckUsageInfo = action.ItemToCheckItemType;
            string itemIdToCheck = action.ItemIdToCheck;
            Dictionary<string, List<string>> itemsToDeleteIDs = action.ItemsToDeleteIDs;

            var itemTypesWhereTypeIsUsed = _actionProcessor.Process(new GetItemTypesWhereItemTypeUsed(typeToCheckUsageInfo));
            // With no referencing item types the item lookup is skipped and null is returned.
            if (itemTypesWhereTypeIsUsed.Count > 0)
            {
                foreach (IList<(string itemName, string itemId)> items in _actionProcessor.Process(
                    new GetItemsWhereItemUsed(itemTypesWhereTypeIsUsed, itemIdToCheck)))
                {
                    var validItems = items.Where(item => !itemsToDeleteIDs.ContainsKey(item.itemId)).ToList();
                    // A batch can be emptied by the filter and still be passed on; the first
                    // non-null details end the search, so later batches are not examined.
                    var result = _actionProcessor.Process(new GetDetailsForFirstItemUsage(itemIdToCheck, itemTypesWhereTypeIsUsed, validItems));
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
    }
}
