/*
 * Returns the Item elements under /Item/Relationships. The absolute XPath reads from the document
 * root whatever element is passed, and it gives an empty list when nothing matches.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetItemsToProcessForGetMessagesForItemHandler : IActionHandler<GetItemsToProcessForGetMessagesForItem, XmlNodeList>
    {
        public XmlNodeList Invoke(GetItemsToProcessForGetMessagesForItem action)
        {
            XmlElement itemNode = action.Item;
            XmlNodeList itemsToProcess = itemNode.SelectNodes("/Item/Relationships/Item");
            return itemsToProcess;
        }   
    }
}
