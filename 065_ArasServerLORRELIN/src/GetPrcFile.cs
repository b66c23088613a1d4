/*
 * Gets the PRC file for an item by passing the given preference property name and the fixed
 * extension "prc" to the GetFileFromItem action. The action's result, null included, is returned
 * unchanged.
 */
using Aras.Mediator;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="Item">Requested item.</param>
/// <param name="PropertyName">Preference property name for selector file.</param>
internal sealed record GetPrcFile
(
    Item Item,
    string PropertyName
): IAction<Item>;

internal sealed class GetPrcFileHandler: IActionHandler<GetPrcFile, Item>
{
    private readonly IActionProcessor _actionProcessor;

    public GetPrcFileHandler
    (
       IActionProcessor actionProcessor
    )
    {
        _actionProcessor = actionProcessor;
    }

    public Item Invoke(GetPrcFile action)
    {
        var queryItem = action.Item;
        var propertyName = action.PropertyName;

        return _actionProcessor.Process(new GetFileFromItem(queryItem, propertyName, "prc"));
    }
}
