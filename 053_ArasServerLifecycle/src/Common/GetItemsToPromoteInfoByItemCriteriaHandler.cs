/*
 * Reads id, current_state, locking and ownership columns for every item that matches a criteria,
 * and checks each row before it is used for promotion. The first row with a lock throws
 * ItemIsLockedException naming that item's id. The first row with a null or empty current_state
 * throws CurrentStateIsNullException with the original criteria. Either error ends the whole
 * batch, so callers never receive partial results. Valid rows are mapped by item id to a
 * PromoteItemInfo that holds the creator, manager, owner, team and current state.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Common;

internal sealed class GetItemsToPromoteInfoByItemCriteriaHandler : IActionHandler<GetItemsToPromoteInfoByItemCriteria, Dictionary<string, PromoteItemInfo>>
{
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;

    public GetItemsToPromoteInfoByItemCriteriaHandler(
        IGetItem getItem,
        IErrorLookup errorLookup)
    {
        _getItem = getItem;
        _errorLookup = errorLookup;
    }

    public Dictionary<string, PromoteItemInfo> Invoke(GetItemsToPromoteInfoByItemCriteria action)
    {
        var itemType = action.ItemType;
        var criteria = action.Criteria;
        var databaseResults = _getItem.GetItemInfoFromDatabase(
            itemType,
            [ "id", "current_state", "locked_by_id", "managed_by_id", "created_by_id", "owned_by_id", "team_id" ],
            criteria);

        var itemType1 = itemType.Name;
        // The dictionary is given the row count as its capacity, so it does not need to grow while
        // the loop fills it.
        var result = new Dictionary<string, PromoteItemInfo>(databaseResults.RowsNumber);

        while (!databaseResults.Eof)
        {
            var itemId = databaseResults.GetValue<string>("id");
            
            // A row with any non-null locked_by_id is rejected, whoever holds the lock.
            if (!databaseResults.IsNull("locked_by_id"))
            {
                throw ItemIsLockedException.Create(
                    _errorLookup,
                    new FailedItemDetails(
                        itemType1,
                        CriteriaType.Id,
                        itemId));
            }

            var currentState = databaseResults.GetValue<string>("current_state");
            
            if (string.IsNullOrEmpty(currentState))
            {
                throw
                    ServerExceptionFactory.Create(
                        _errorLookup,
                        typeof(CurrentStateIsNullException),
                        new FailedItemDetails(
                            itemType1,
                            criteria),
                        _getItem);
            }

            // The indexer is used instead of Add, so if an id appeared twice the later row would
            // replace the earlier one rather than throw.
            result[itemId] = new PromoteItemInfo(
                databaseResults.GetValue<string>("created_by_id"),
                databaseResults.GetValue<string>("managed_by_id"),
                databaseResults.GetValue<string>("owned_by_id"),
                databaseResults.GetValue<string>("team_id"),
                currentState);

            databaseResults.MoveNext();
        }

        return result;
    }
}
