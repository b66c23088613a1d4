/*
 * Looks up the ConversionRule item named "Aras 3D PRC to SCS Conversion". It returns null when no
 * such rule is found and throws when the server reports an error.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.IOM;

namespace Aras.Server.LORRELIN;

internal sealed record GetConversionRule
(
): IAction<Item>;

internal sealed class GetConversionRuleHandler: IActionHandler<GetConversionRule, Item>
{
    private readonly Innovator _innovator;

    public GetConversionRuleHandler
    (
         IServerConnection serverConnection
    )
    {
        _innovator = new Innovator(serverConnection);
    }

    public Item Invoke(GetConversionRule action)
    {
        var item = _innovator.newItem("ConversionRule", "get");
        item.setProperty("name", "Aras 3D PRC to SCS Conversion");
        item = item.apply();
        // The empty check runs before the error check, so a lookup that matches nothing returns
        // null and does not reach the throw.
        if (item.isEmpty())
        {
            return null;
        }

        if (item.isError())
        {
            throw new InnovatorServerException(item.dom);
        }

        return item;
    }
}
