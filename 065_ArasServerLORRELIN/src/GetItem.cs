/*
 * Reloads the queried item from the database by its resolved id and keeps the caller's select
 * list. Any server error is turned into an ItemNotFoundException that carries the item type and
 * id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="QueryItem">Requested item.</param>
internal sealed record GetItem
(
    Item QueryItem
): IAction<Item>;

internal sealed class GetItemHandler: IActionHandler<GetItem, Item>
{
    private readonly Innovator _innovator;
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public GetItemHandler
    (
         IServerConnection serverConnection,
         IErrorLookup errorLookup,
         IActionProcessor actionProcessor
    )
    {
        _innovator = new Innovator(serverConnection);
        _errorLookup = errorLookup;
        _actionProcessor = actionProcessor;
    }

    public Item Invoke(GetItem action)
    {
        var queryItem = action.QueryItem;
        // The id comes from the GetItemId action, not straight from the query item, so the rule in
        // that action decides which record is read.
        var itemId = _actionProcessor.Process(new GetItemId(queryItem));
        var itemType = queryItem.getType();

        var item = _innovator.newItem(itemType, "get");
        item.setID(itemId);
        //To avoid error while getting not defined property
        item.setAttribute("select", queryItem.node.GetAttribute("select"));
        //Throwing errors
        var itemFromDb = item.apply();
        // Every error result is reported as a not-found failure keyed on the type and id, whatever
        // the server's actual cause was.
        if (itemFromDb.isError())
        {
            throw ItemNotFoundException.Create(_errorLookup, new FailedItemDetails(itemType, CriteriaType.Id, itemId));
        }

        return itemFromDb;
    }
}
