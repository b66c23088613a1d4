/*
 * Rewrites each message created-on text node as its time in the target format, followed by a space
 * and the UTC offset of the corporate time zone, with both values computed by actions sent to the
 * processor.
 */
using System.Globalization;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions
{
	[ActionHandler]
	internal sealed class SetLocalTimeHandler : IActionHandler<SetLocalTime>
	{
		private readonly IActionProcessor _actionProcessor;

		public SetLocalTimeHandler(IActionProcessor actionProcessor)
		{
			_actionProcessor = actionProcessor;
		}

		public void Invoke(SetLocalTime action)
		{
			foreach (XmlNode messageCreatedOnNode in action.MessageCreatedOnNodes)
			{
				// Both arguments are evaluated before the assignment, so the time conversion and
				// the offset lookup both see the original, unconverted value.
				messageCreatedOnNode.Value = string.Format(
					CultureInfo.InvariantCulture,
					"{0} {1}",
					_actionProcessor.Process(new ConvertTimeFromNeutralToLorrelinFormat(messageCreatedOnNode.Value)),
					_actionProcessor.Process(new GetUtcOffsetFromCorporateTimeZone(messageCreatedOnNode.Value)));
			}
		}
	}
}
