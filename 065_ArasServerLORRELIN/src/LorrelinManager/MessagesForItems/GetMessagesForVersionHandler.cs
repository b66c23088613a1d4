/*
 * Fetches the SecureMessage items attached to an item up to a given generation and returns the
 * Item nodes from the SOAP Result. It first builds a where clause by sending GetWhereAttribute
 * through the action processor. It then either imports the caller's filter element and extends it,
 * or writes a complete request from scratch. Both paths set the same select list from
 * SecureMessage.Properties and the same three conditions: config id, item type name, and
 * item_version no higher than the generation.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.LORRELIN;
using Aras.Mediator;
using System;
using System.Security;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class GetMessagesForVersionHandler : IActionHandler<GetMessagesForVersion, XmlNodeList>
    {
        private readonly IGetItem _getItem;
        private readonly IActionProcessor _actionProcessor;

        public GetMessagesForVersionHandler(
            IGetItem getItem,
            IActionProcessor actionProcessor
        )
        {
            _getItem = getItem;
            _actionProcessor = actionProcessor;
        }

        public XmlNodeList Invoke(GetMessagesForVersion action)
        {
            ItemForMessages item = action.Item;
            XmlElement filter = action.Filter;
            string orderBy = action.OrderBy;
            string whereAttribute = _actionProcessor.Process<string>(new GetWhereAttribute(item));
            XmlDocument docWithFilter = BaseXml.CreateNewXMLDocument();
            XmlDocument resultDoc = BaseXml.CreateNewXMLDocument();
            if (filter != null)
            {
                // The caller's filter is imported into the new document. Its where and select
                // attributes are then set here, replacing any values it carried, and the three
                // condition children are appended to it.
                BaseXml.ImportNode(filter, docWithFilter, docWithFilter);
                var resultFilter = (XmlElement)docWithFilter.SelectSingleNode("/Item");
                resultFilter.SetAttribute("where", whereAttribute);
                resultFilter.SetAttribute("select", string.Join(",", SecureMessage.Properties));
                _actionProcessor.Process<XmlElement>(
                    new AddChildElement(resultFilter, "item_config_id", item.ConfigId)
                );
                _actionProcessor.Process<XmlElement>(
                    new AddChildElement(resultFilter, "item_type_name", item.TypeName)
                );
                var item_version = _actionProcessor.Process<XmlElement>(
                    new AddChildElement(resultFilter, "item_version", item.Generation)
                );
                // The le condition matches item_version up to and including the current
                // generation; for example, generation 3 matches versions 3 and below.
                item_version.SetAttribute("condition", "le");
            }
            else
            {
                // Without a caller filter, orderBy and the where clause are passed through
                // SecurityElement.Escape, because they go into attribute values of the built
                // request.
                string generation = item.Generation;
                string configId = item.ConfigId;
                string typeName = item.TypeName;
                docWithFilter.LoadXml($"<Item type=\"SecureMessage\" action=\"get\" orderBy=\"{SecurityElement.Escape(orderBy)}\" where=\"{SecurityElement.Escape(whereAttribute)}\">" +
                    $"<item_config_id>{configId}</item_config_id>" +
                    $"<item_type_name>{typeName}</item_type_name>" +
                    $"<item_version condition=\"le\">{generation}</item_version>" +
                    $"</Item>");
                ((XmlElement)docWithFilter.SelectSingleNode("/Item")).SetAttribute("select", string.Join(",", SecureMessage.Properties));
            }

            try
            {
                _getItem.GetItem(docWithFilter, resultDoc);
                if (!Soap.HasAnyFault(resultDoc))
                {
                    // The XPath accepts Envelope and Body either in the SOAP envelope namespace or
                    // in no namespace, and returns the Item children of Result. An empty list
                    // means no messages matched.
                    return resultDoc.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
                }
            }
            catch
            {
                // If GetItem throws, a response that Soap.HasZeroFault accepts gives null. Any
                // other fault is raised again as an ArgumentException carrying the fault string.
                if (Soap.HasZeroFault(resultDoc))
                {
                    return null;
                }
                else
                {
                    throw new ArgumentException(Soap.GetFaultString(resultDoc));
                }
            }

            // Reached when the response carries a fault but GetItem did not throw.
            return null;
        }
    }
}
