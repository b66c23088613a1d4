/*
 * Adds an item_type_color element to every Result/Item holding its item type's background color.
 * The map from item type id to color is built once through the action processor from the supplied
 * item types, and then each node's item_type_id is looked up in that map.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.ItemTypeBackgrounds;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions
{
	[ActionHandler]
	internal sealed class SetRightBorderColorHandler : IActionHandler<SetRightBorderColor>
	{
		private readonly IActionProcessor _actionProcessor;

		public SetRightBorderColorHandler(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		public void Invoke(SetRightBorderColor action)
		{
			XmlDocument inputDoc = action.InputDoc;
			Dictionary<string, Item> itemTypeItems = action.ItemTypeItems;
			Dictionary<string, string> itemTypeBackgrounds = _actionProcessor.Process(
				new GetItemTypeBackgrounds(
					itemTypeItems));
			foreach (XmlNode node in inputDoc.SelectNodes("/Result/Item"))
			{
				string itemTypeId = node.SelectSingleNode("item_type_id/text()").Value;
				XmlElement colorElement = inputDoc.CreateElement("item_type_color");
				// An item_type_id that is missing from the map throws KeyNotFoundException, so
				// every item type found in the document must also be in the dictionary.
				colorElement.InnerText = itemTypeBackgrounds[itemTypeId];
				node.AppendChild(colorElement);
			}
		}
	}
}
