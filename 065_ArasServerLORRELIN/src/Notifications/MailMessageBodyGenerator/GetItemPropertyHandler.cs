/*
 * Reads one property of one item from the server. It builds an AML get request for the given type
 * and id that selects only that property, applies it, and returns the property's value. If the
 * server answers with an error, it throws an exception instead.
 */
using System.Globalization;
using System.Security;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;

internal sealed class GetItemPropertyHandler(IServerConnection serverConnection) : IActionHandler<GetItemProperty, string>
{
    private readonly Innovator _innovator = new(serverConnection);

    public string Invoke(GetItemProperty action)
    {
        var itemType = action.ItemType;
        var itemId = action.ItemId;
        var itemProperty = action.ItemProperty;
        var query = _innovator.newItem();
        // SecurityElement.Escape turns quotes, ampersands and angle brackets into entities, so
        // each value stays inside its quoted attribute.
        query.loadAML(string.Format(CultureInfo.InvariantCulture, "<AML><Item action='get' type='{0}' id='{1}' select='{2}' /></AML>",
            SecurityElement.Escape(itemType),
            SecurityElement.Escape(itemId),
            SecurityElement.Escape(itemProperty)));
        query = query.apply();
        if (query.isError())
        {
            throw new InnovatorServerException(query.dom);
        }

        return query.getProperty(itemProperty);
    }
}
