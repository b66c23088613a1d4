/*
 * Loads an identity into the output document. The action processor first fetches a source item
 * from the database for the input document, then reads an identity id out of it. When the id is
 * non-empty and an Identity get by that id returns an item, the first item's XML replaces the
 * output document's contents. Otherwise the output document is left as it was.
 */
using Innovator = Aras.IOM.Innovator;
using Item = Aras.IOM.Item;
using IServerConnection = Aras.IOM.IServerConnection;
using XmlDocument = System.Xml.XmlDocument;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetDefaultVisibilityIdentityHandler : IActionHandler<GetDefaultVisibilityIdentityAction>
    {
        private readonly IServerConnection _serverConnection;
        private readonly IActionProcessor _actionProcessor;

        public GetDefaultVisibilityIdentityHandler(
            IServerConnection serverConnection,
            IActionProcessor actionProcessor)
        {
            _serverConnection = serverConnection;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetDefaultVisibilityIdentityAction action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;
            var sourceItem = _actionProcessor.Process(new GetDataFromDb(inDom));
            string id = _actionProcessor.Process(new ReadData(sourceItem));
            // A null or empty id skips the Identity query entirely.
            if (!string.IsNullOrEmpty(id))
            {
                Innovator inn = new Innovator(_serverConnection);
                Item item = inn.newItem("Identity", "get");
                item.setAttribute("id", id);
                item = item.apply();
                if (item.getItemCount() > 0)
                {
                    Item itm = item.getItemByIndex(0);
                    // LoadXml replaces everything outDom held before with this single Item
                    // element.
                    outDom.LoadXml(itm.dom.OuterXml);
                }
            }
        }
    }
}
