/*
 * Finds the view card for a graph view definition and item type and writes it into the SOAP
 * response. The item type comes from item_type_id or, if that is empty, from the node type of the
 * request's gvn item; gvd_id is passed on as given, even when empty.
 */
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.GraphNavigation
{
	internal class GnGetViewCard : IInternalMethod
	{
		private readonly IServerConnection _serverConnection;

		public GnGetViewCard(IServerConnection serverConnection)
		{
			_serverConnection = serverConnection;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var innovator = new Innovator(_serverConnection);
			var inputParameter = innovator.getItemInDom(inDom);
			var gvdId = inputParameter.getProperty("gvd_id");
			var itemTypeId = inputParameter.getProperty("item_type_id");
			if (string.IsNullOrEmpty(itemTypeId))
			{
				var nodeTypeId = inputParameter.getPropertyItem("gvn")?.getProperty("node_type_id");
				if (!string.IsNullOrEmpty(nodeTypeId))
				{
					var nodeType = innovator.getItemById("gn_NodeType", nodeTypeId);
					// A node type id that finds no node type leaves itemTypeId null and falls
					// through to the error below.
					itemTypeId = nodeType?.getProperty("itemtype_id");
				}
			}

			if (string.IsNullOrEmpty(itemTypeId))
			{
				throw new InnovatorServerException("Either ItemType id or Graph View Node should be specified.");
			}

			var gvdHelper = new DataAccessLayer(innovator);
			var actualViewCard = gvdHelper.GetViewCard(gvdId, itemTypeId);
			if (actualViewCard == null)
			{
				throw new InnovatorServerException("No View Card items found.");
			}
			Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(actualViewCard.dom.DocumentElement, true));
		}
	}
}
