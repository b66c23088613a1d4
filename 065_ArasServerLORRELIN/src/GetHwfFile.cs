/*
 * Gets the hwf file for an item by passing the given preference property name and the fixed
 * extension "hwf" to the GetFileFromItem action. Whatever that action returns, null included, is
 * passed back unchanged.
 */
using Aras.Mediator;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

/// <param name="Item">Requested item.</param>
/// <param name="PropertyName">Preference property name for selector file.</param>
internal sealed record GetHwfFile
(
    Item Item,
    string PropertyName
): IAction<Item>;

internal sealed class GetHwfFileHandler: IActionHandler<GetHwfFile, Item>
{
    private readonly IActionProcessor _actionProcessor;

    public GetHwfFileHandler
    (
       IActionProcessor actionProcessor
    )
    {
        _actionProcessor = actionProcessor;
    }

    public Item Invoke(GetHwfFile action)
    {
        var queryItem = action.Item;
        var propertyName = action.PropertyName;

        return _actionProcessor.Process(new GetFileFromItem(queryItem, propertyName, "hwf"));
    }
}
