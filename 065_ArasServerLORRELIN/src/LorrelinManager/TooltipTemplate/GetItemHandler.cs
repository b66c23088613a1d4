/*
 * Fetches one item by type and id through the injected item service, and returns its Item node or
 * null.
 */
using System;
using System.Globalization;
using Aras.Server.Core;
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate;

/// <exclude/>
internal sealed class GetItemHandler : IActionHandler<GetItem, XmlNode>
{
    private readonly Core.Abstractions.Internal.IGetItem _getItem;
    
    public GetItemHandler(Core.Abstractions.Internal.IGetItem getItem)
    {
        _getItem = getItem;
    } 
    
    public XmlNode Invoke(GetItem action)
    {
        var itemTypeName = action.ItemTypeName; ;
        var requiredItemName = action.RequiredItemName;
        var id = action.Id;
        // A required name of "Item", in any case, selects the action's item type name instead. For
        // example, "item" with item type "Part" queries Part.
        var type = String.Compare(requiredItemName, "Item", StringComparison.OrdinalIgnoreCase) == 0 ? itemTypeName : requiredItemName;
        // Unless both the type and the id are present, no request is built and null is returned.
        if (!String.IsNullOrEmpty(type) && !String.IsNullOrEmpty(id))
        {
            var getResult = BaseXml.CreateNewXMLDocument();
            // Builds a one-element get request, for example <Item type='Part' id='ABC'
            // action='get' />.
            var requestString = String.Format(CultureInfo.InvariantCulture, "<Item type='{0}' id='{1}' action='get' />", type, id);
            var request = BaseXml.CreateNewXMLDocument();
            try
            {
                request.LoadXml(requestString);
                _getItem.GetItem(request, getResult);
                // A fault in the result gives null rather than throwing.
                if (!Soap.HasAnyFault(getResult))
                {
                    // Matches Envelope and Body by local name under either the SOAP envelope
                    // namespace or no namespace, then takes the first Result/Item. This is null if
                    // there is none.
                    return getResult.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
                }
            }
            catch (InnovatorServerException)
            {
                return null;
            }
        }
        return null;
    }
}
