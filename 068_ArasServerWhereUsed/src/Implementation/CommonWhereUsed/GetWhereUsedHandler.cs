/*
 * Builds the where-used tree for one item by chaining three mediator actions. It first loads the
 * item itself as a structure node, then fetches the items that reference it. It then turns those
 * references into structure nodes and attaches them under the root node. The order is fixed
 * because the third action consumes the second's result. The returned root carries every found
 * user in its Nodes.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed
{
    internal sealed class GetWhereUsedHandler : IActionHandler<GetWhereUsed, WhereUsedItem>
    {
        private readonly Core.Abstractions.Internal.IErrorLookup _errorLookup;
        private readonly ICacheItemType _cacheItemType;
        private readonly IActionProcessor _actionProcessor;

        public GetWhereUsedHandler(
            Core.Abstractions.Internal.IErrorLookup errorLookup,
            ICacheItemType cacheItemType,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _cacheItemType = cacheItemType;
            _actionProcessor = actionProcessor;
        }

        public WhereUsedItem Invoke(GetWhereUsed action)
        {
            string itemTypeName = action.ItemTypeName;
            string itemId = action.ItemId;
            // The item type is resolved once by name and handed to all three actions.
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, itemTypeName);
            var item = _actionProcessor.Process(
                new GetStructureItem(itemType, itemId));

            var fetchReferences = _actionProcessor.Process(
                new GetItemsWhereItemUsed(itemType, itemId));

            var structures = _actionProcessor.Process(
                new GetReferencedStructureItems(itemType, fetchReferences));

            item.Nodes.AddRange(structures);
            return item;
        }
    }
}
