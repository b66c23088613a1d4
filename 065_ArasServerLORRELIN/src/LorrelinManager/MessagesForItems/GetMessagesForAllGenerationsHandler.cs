/*
 * Queries SecureMessage items belonging to one item's config id and type name, using a where
 * clause from GetWhereAttribute and a select list built from SecureMessage.Properties. A
 * caller-supplied filter becomes the request document itself; otherwise a request is built with
 * the action's orderBy. The Item nodes of the SOAP result are returned, or null when the result
 * carries a fault and no exception was raised.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed class GetMessagesForAllGenerationsHandler : IActionHandler<GetMessagesForAllGenerations, System.Xml.XmlNodeList>
{
    private readonly IGetItem _getItem;
    private readonly IActionProcessor _actionProcessor;

    public GetMessagesForAllGenerationsHandler(IGetItem getItem, IActionProcessor actionProcessor)
    {
        _getItem = getItem;
        _actionProcessor = actionProcessor;
    }

    public System.Xml.XmlNodeList Invoke(GetMessagesForAllGenerations action)
    {
        var item = action.Item;
        var filter = action.Filter;
        var orderBy = action.OrderBy;
        var where = _actionProcessor.Process<string>(new GetWhereAttribute(item));

        var getMessagesItem = BaseXml.CreateNewXMLDocument();
        var getMessagesItemResult = BaseXml.CreateNewXMLDocument();

        // The filter is copied into the empty request document, and its root Item then gets the
        // where, select, item_config_id and item_type_name values; the action's orderBy is not
        // applied on this path.
        if (filter != null)
        {
            BaseXml.ImportNode(filter, getMessagesItem, getMessagesItem);
            var itemFilter = (XmlElement)getMessagesItem.SelectSingleNode("/Item");
            itemFilter.SetAttribute("where", where);
            itemFilter.SetAttribute("select", string.Join(",", SecureMessage.Properties));
            XmlItem.SetItemProperty(itemFilter, "item_config_id", item.ConfigId);
            XmlItem.SetItemProperty(itemFilter, "item_type_name", item.TypeName);
        }
        else
        {
            getMessagesItem.LoadXml(string.Format(CultureInfo.InvariantCulture, "<Item type=\"SecureMessage\" action=\"get\" orderBy=\"{0}\" where=\"{1}\">" +
                "<item_config_id>{2}</item_config_id>" +
                "<item_type_name>{3}</item_type_name>" +
                "</Item>",
                SecurityElement.Escape(orderBy), SecurityElement.Escape(where), SecurityElement.Escape(item.ConfigId), SecurityElement.Escape(item.TypeName)));

            var itemFilter = (XmlElement)getMessagesItem.SelectSingleNode("/Item");
            itemFilter.SetAttribute("select", string.Join(",", SecureMessage.Properties));
        }

        try
        {
            _getItem.GetItem(getMessagesItem, getMessagesItemResult);

            if (!Soap.HasAnyFault(getMessagesItemResult))
            {
                // The path accepts Envelope and Body either in the SOAP envelope namespace or in
                // no namespace, and selects the Item elements under Result.
                return getMessagesItemResult.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
            }
        }
        catch
        {
            // When GetItem throws, the result document decides the outcome: if Soap.HasZeroFault
            // reports true, null is returned as if there were no messages, otherwise the fault
            // string is raised as an ArgumentException.
            if (Soap.HasZeroFault(getMessagesItemResult))
            {
                return null;
            }
            else
            {
                throw new ArgumentException(Soap.GetFaultString(getMessagesItemResult));
            }
        }

        return null;
    }
}
