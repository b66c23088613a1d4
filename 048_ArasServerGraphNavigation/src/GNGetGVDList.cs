/*
 * Returns the graph view definitions that DataAccessLayer reports as valid for one item type and
 * writes them into the SOAP response body. The item type id comes from the request's item property
 * or, without that item, from item_type_id.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.GraphNavigation
{
	internal class GnGetGVDList : IInternalMethod
	{
		private readonly IServerConnection _serverConnection;
		
		public GnGetGVDList(IServerConnection serverConnection)
		{
			_serverConnection = serverConnection;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var innovator = new Innovator(_serverConnection);
			var itemParameter = innovator.getItemInDom(inDom);
			var itemPropertyItem = itemParameter.getPropertyItem("item");
			// An item passed as "item" takes precedence; its typeId attribute is used as the item
			// type id, and item_type_id is the fallback.
			string itemTypeId = itemPropertyItem != null ? itemPropertyItem.getAttribute("typeId") : itemParameter.getProperty("item_type_id");
			// An item that lacks a typeId attribute is not retried with item_type_id, so it also
			// ends here.
			if (string.IsNullOrEmpty(itemTypeId))
			{
				throw new InnovatorServerException("Either item or item type id parameter should be passed.");
			}
			var gvdHelper = new DataAccessLayer(innovator);
			var gvdList = gvdHelper.GetValidGraphViewDefinitions(itemTypeId);
			Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(gvdList.dom.DocumentElement, true));
		}
	}
}
