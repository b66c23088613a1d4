/*
 * Puts each creator's keyed name on the message_created_by_id elements under Result/Item as a
 * keyed_name attribute, fetched by user id through the action processor.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions
{
	[ActionHandler]
	internal sealed class SetUserNamesHandler : IActionHandler<SetUserNames>
	{
		private readonly IActionProcessor _actionProcessor;

		public SetUserNamesHandler(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		public void Invoke(SetUserNames action)
		{
			foreach (XmlElement idElement in action.InputDoc.SelectNodes("/Result/Item/message_created_by_id"))
			{
				string userName = _actionProcessor.Process(
					new GetItemProperty("user", idElement.InnerText, "keyed_name"));
				// The element's text, the user id, is left unchanged; only the attribute is added
				// or overwritten.
				idElement.SetAttribute("keyed_name", userName);
			}
		}
	}
}
