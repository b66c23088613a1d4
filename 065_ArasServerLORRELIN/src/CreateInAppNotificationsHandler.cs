/*
 * Creates one 'LORRELIN Notification Message' item per target user, linking the user's alias
 * identity to the message id, and posts them all in a single applyAML call. Each item is formatted
 * from the template, loaded into a fresh Item and chained onto the first one, so the first item's
 * dom carries every entry. An error result is rethrown as an InnovatorServerException.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using System.Globalization;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed class CreateInAppNotificationsHandler : IActionHandler<CreateInAppNotifications>
    {
        /// <summary>
        /// Slot {0} takes the user's alias identity id and {1} the message's id.
        /// </summary>
        private const string LorrelinNotificationMessageTemplate =
"""

<Item type='LORRELIN Notification Message' action='add' doGetItem='0'>
	<target>{0}</target>
	<message_id>{1}</message_id>
</Item>
""";

        public void Invoke(CreateInAppNotifications action)
        {
            XmlElement messageNd = action.MessageNd;
            TargetUser[] targetUsers = action.TargetUsers;
            Innovator innovator = action.Innovator;

            Item batchItem = null;

            foreach (TargetUser targetUser in targetUsers)
            {
                Item notificationEntryItem = innovator.newItem();

                notificationEntryItem.loadAML(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        $$"""
<AML>{{LorrelinNotificationMessageTemplate}}</AML>
""",
                        targetUser.NotificationUserAliasIdentityId,
                        XmlItem.GetItemProperty(messageNd, "id")
                    )
                );
                // The first item becomes the batch head and later ones are appended to it, so
                // three users give one applyAML posting three add requests.
                if (batchItem == null)
                    batchItem = notificationEntryItem;
                else
                    batchItem.appendItem(notificationEntryItem);
            }

            // With an empty user list, batchItem stays null and there is nothing to post.
            if (batchItem == null)
                return;
            var resultItem = innovator.applyAML(batchItem.dom.OuterXml);
            if (resultItem.isError())
                throw new InnovatorServerException(resultItem.dom);
        }
    }
}
