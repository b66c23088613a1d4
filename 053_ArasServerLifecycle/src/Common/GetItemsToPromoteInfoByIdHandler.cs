/*
 * Gets the promotion info for a single item id by building an [ID] ItemCriteria and passing it to
 * the criteria-based GetItemsToPromoteInfoByItemCriteria action. It returns the value of the first
 * dictionary entry.
 */
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;

namespace Aras.Server.Lifecycle.Common;

internal sealed class GetItemsToPromoteInfoByIdHandler : IActionHandler<GetItemsToPromoteInfoById, PromoteItemInfo>
{
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public GetItemsToPromoteInfoByIdHandler(
        IErrorLookup errorLookup,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _actionProcessor = actionProcessor;
    }

    public PromoteItemInfo Invoke(GetItemsToPromoteInfoById action)
    {
        var itemTypeInfo = action.ItemType;
        var id = action.Id;
        var itemPromoteInfoByIdCriteria = new ItemCriteria(_errorLookup, "[ID]", id);
        var itemsToPromoteInfo = _actionProcessor.Process(new GetItemsToPromoteInfoByItemCriteria(itemTypeInfo, itemPromoteInfoByIdCriteria));

        // When the dictionary is empty, FirstOrDefault yields a default KeyValuePair, so the
        // method returns the default value of PromoteItemInfo and does not throw.
        return itemsToPromoteInfo.FirstOrDefault().Value;
    }
}
