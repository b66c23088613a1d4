/*
 * Narrows a list of item elements to those whose ids come back from a server get. The ids are
 * grouped by type, one get per type is issued, and each input element whose id matches a returned
 * Result/Item is deep-copied into a new ItemsForMessages document. The caller receives nodes from
 * that new document, not the original input nodes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class CheckPermissionsForItemsHandler : IActionHandler<CheckPermissionsForItems, XmlNodeList>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public CheckPermissionsForItemsHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public XmlNodeList Invoke(CheckPermissionsForItems action)
        {
            XmlNodeList itemElements = action.ItemsNodeList;
            // Elements that lack a type or an id attribute are left out of the grouping, so an
            // input made only of such elements produces an empty dictionary and hits the exception
            // below.
            Dictionary<string, ArrayList> itemsPerType = _actionProcessor.Process(new SortItemsByItemType(itemElements));


            if (itemsPerType.Count < 1)
            {
                throw new PropertyValueFormatException(
                    _errorLookup.Lookup("LORRELIN_NoItemForWichMessagesShouldBeRetrieved"));
            }

            var itemsResult = _actionProcessor.Process(new GetItemsByTypeAndIds(itemsPerType));
            
            XmlDocument tempDoc = BaseXml.CreateNewXMLDocument();
            // The path accepts Envelope and Body either in the SOAP envelope namespace or with no
            // namespace. It keeps only Result/Item elements whose discover_only is absent or not
            // 1.
            var resultItems = itemsResult.SelectNodes(
                "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                "/Result/Item[not(@discover_only) or @discover_only != 1]").Cast<XmlElement>();
            
            tempDoc.AppendChild(tempDoc.CreateElement("ItemsForMessages"));

            if (resultItems.Any())
            {
                // Walking from the last index down reverses the order. With inputs A, B, C and
                // results holding A and C, the output is C then A.
                for (int i = itemElements.Count - 1; i >= 0; i += -1)
                {
                    var itemElement = itemElements[i];
                    var itemId = itemElement.Attributes?["id"]?.Value;
                    if (itemId == null)
                    {
                        continue;
                    }
                    
                    // CompareString with false is a binary, case-sensitive comparison, so ids
                    // differing only in case do not match.
                    bool found = resultItems.Any(resultItem =>
                        Operators.CompareString(resultItem.GetAttribute("id"), itemId, false) == 0);

                    if (found)
                    {
                        XmlNode improtedNode = tempDoc.ImportNode(itemElement, true);
                        tempDoc.DocumentElement.AppendChild(improtedNode);
                    }

                }
            }
            
            // When nothing matched, this still returns an empty node list rather than null.
            itemElements = tempDoc.SelectNodes("/ItemsForMessages/Item");
            return itemElements;
        }


    }
}
