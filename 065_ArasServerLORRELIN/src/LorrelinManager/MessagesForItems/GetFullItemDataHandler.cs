/*
 * Fetches an item by type and id, requesting only config_id, generation, id and type, and returns
 * the single item taken from the response by Soap.GetNotNullResponseItem.
 */
using System;
using System.Globalization;
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed class GetFullItemDataHandler : IActionHandler<GetFullItemData, System.Xml.XmlElement>
{
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;

    public GetFullItemDataHandler(IGetItem getItem, IErrorLookup errorLookup)
    {
        _getItem = getItem;
        _errorLookup = errorLookup;
    }

    public System.Xml.XmlElement Invoke(GetFullItemData action)
    {
        var type = action.Type;
        var id = action.Id;
        var getItemRequest = BaseXml.CreateNewXMLDocument();
        // SecurityElement.Escape turns quotes, ampersands and angle brackets into entities, so a
        // type or id containing them cannot break the attributes of the request XML.
        getItemRequest.LoadXml(string.Format(CultureInfo.InvariantCulture, "<Item action='get' type='{0}' id='{1}' select='config_id,generation,id,type'></Item>", SecurityElement.Escape(type), SecurityElement.Escape(id)));

        var getItemResult = BaseXml.CreateNewXMLDocument();
        _getItem.GetItem(getItemRequest, getItemResult);

        return Soap.GetNotNullResponseItem(getItemResult, _errorLookup);
    }
}
