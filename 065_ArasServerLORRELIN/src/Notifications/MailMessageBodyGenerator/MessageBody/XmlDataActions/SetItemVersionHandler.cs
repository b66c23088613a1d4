/*
 * Blanks the item_version text of every Result/Item whose item type is not versionable, judged by
 * the type's is_versionable property. The item type is found by the node's item_type_id in the
 * supplied dictionary.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions
{
	[ActionHandler]
	internal sealed class SetItemVersionHandler : IActionHandler<SetItemVersion>
	{
		public void Invoke(SetItemVersion action)
		{
			XmlDocument inputDoc = action.InputDoc;
			Dictionary<string, Item> itemTypeItems = action.ItemTypeItems;
			foreach (XmlNode node in inputDoc.SelectNodes("/Result/Item"))
			{
				string itemTypeId = node.SelectSingleNode("item_type_id/text()").Value;
				// Any value other than "1", including a missing property, counts as not
				// versionable.
				if (itemTypeItems[itemTypeId].getProperty("is_versionable") != "1")
				{
					node.SelectSingleNode("item_version/text()").Value = string.Empty;
				}
			}
		}
	}
}
