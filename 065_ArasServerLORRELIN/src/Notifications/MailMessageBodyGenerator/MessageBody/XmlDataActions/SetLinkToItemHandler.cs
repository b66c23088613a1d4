/*
 * Appends a link_to_item element to every Result/Item node. The link is built from the client URI
 * with "/Client" removed, followed by a StartItem query that names the item type, then a colon and
 * the item id. The item type name is looked up in the supplied dictionary by the node's
 * item_type_id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions
{
	[ActionHandler]
	internal sealed class SetLinkToItemHandler : IActionHandler<SetLinkToItem>
	{
		private readonly IInnovatorClientUriProvider _innovatorClientUriProvider;

		public SetLinkToItemHandler(IInnovatorClientUriProvider innovatorClientUriProvider)
		{
			_innovatorClientUriProvider = innovatorClientUriProvider;
		}

		public void Invoke(SetLinkToItem action)
		{
			XmlDocument inputDoc = action.InputDoc;
			Dictionary<string, Aras.IOM.Item> itemTypeItems = action.ItemTypeItems;
			foreach (XmlNode node in inputDoc.SelectNodes("/Result/Item"))
			{
				string itemTypeId = XmlItem.GetItemProperty(node, "item_type_id");
				string itemTypeName = itemTypeItems[itemTypeId].getProperty("name");
				string itemId = XmlItem.GetItemProperty(node, "item_id");
				XmlElement linkElement = inputDoc.CreateElement("link_to_item");
				// Replace drops every "/Client" in the URI, matched without regard to case, not
				// only a trailing one.
				string host = _innovatorClientUriProvider.GetInnovatorClientUri().AbsoluteUri.Replace("/Client", string.Empty, StringComparison.OrdinalIgnoreCase);
				// The type name is escaped so that spaces and reserved characters survive the
				// query; a type "Part Doc" with id X gives "?StartItem=Part%20Doc:X".
				linkElement.InnerText = $"{host}?StartItem={Uri.EscapeDataString(itemTypeName)}:{itemId}";
				node.AppendChild(linkElement);
			}
		}
	}
}
