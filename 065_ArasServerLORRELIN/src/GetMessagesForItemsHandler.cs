/*
 * Collects messages for the items in a request. It extracts the request Item, then that Item's
 * relationship items, filter and all-generations flag through separate actions. It then picks an
 * ordering, ensures a license is consumed and replaces the output document with the collected
 * messages.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetMessagesForItemsHandler : IActionHandler<GetMessagesForItemsAction>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetMessagesForItemsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetMessagesForItemsAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            var requestItem = _actionProcessor.Process(new GetRequestItem(inDom));
            
            var items = _actionProcessor.Process(new GetItemsToProcessForGetMessagesForItem(requestItem));
            var filterNode = _actionProcessor.Process(new GetFilterValue(requestItem));
            var loadAllGenerations = _actionProcessor.Process(new GetAllGenerationsValue(requestItem));

            // An orderBy attribute on the input's root element overrides the default, which orders
            // newest created_on_tick first.
            string orderBy = inDom.DocumentElement.Attributes["orderBy"] != null ? 
                inDom.DocumentElement.Attributes["orderBy"].Value : 
                "created_on_tick desc";

            _actionProcessor.Process(new Lorrelin.LorrelinManager.EnsureConsumeLicense());
            XmlDocument temp = _actionProcessor.Process(new Lorrelin.LorrelinManager.MessagesForItems.CollectMessagesForItems(
                items, filterNode, orderBy, loadAllGenerations));
            // Clearing outDom first leaves the collected result as its only root.
            outDom.RemoveAll();
            BaseXml.ImportNode(temp.DocumentElement, outDom, outDom);
        }
    }
}
