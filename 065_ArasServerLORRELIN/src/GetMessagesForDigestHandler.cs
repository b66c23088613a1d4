/*
 * Fetches one user's LORRELINEmailDigestEntry items, newest first by message_created_on_tick, with
 * an AML get and returns the result document. The user id is XML-escaped before it is placed in
 * the AML.
 */
using System.Xml;
using System.Security;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetMessagesForDigestHandler : IActionHandler<GetMessagesForDigest, XmlDocument>
    {
        public XmlDocument Invoke(GetMessagesForDigest action)
        {
            var notificationUser = action.NotificationUser;
            var item = action.Innovator.newItem();
            item.loadAML(@"
<AML>
	<Item type='LORRELINEmailDigestEntry' orderBy='message_created_on_tick DESC'>
		<notification_user_id>" + SecurityElement.Escape(notificationUser.NotificationUserId) + @"</notification_user_id>
	</Item>
</AML>");
            item = item.apply("get");
            // An error result that is also empty is returned rather than thrown; the caller then
            // finds no Item nodes and skips the user.
            if (item.isError() && !item.isEmpty())
            {
                throw new InnovatorServerException(item.dom);
            }

            return item.dom;
        }
    }
}
