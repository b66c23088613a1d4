/*
 * Builds the inline image attachments for a notification email: a message icon, a reply icon, both
 * or none, as the action requests. Each resource reads a file under the application's physical
 * path. It also gets a fixed content id that the email body can refer to, e.g. cid:messageIcon.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator
{
    internal sealed class GenerateLinkedResoursesHandler : IActionHandler<GenerateLinkedResourses, List<LinkedResource>>
    {
        private const string MessageIconPath = "images/CommentMessage.png";
        /// <summary>
        /// These content ids must match the cid references in the HTML body for the icons to show.
        /// </summary>
        private const string MessageIconId = "messageIcon";

        private const string ReplyMessageIconPath = "images/ReplyMessage.png";
        private const string ReplyMessageIconId = "replyMessageIcon";

        public List<LinkedResource> Invoke(GenerateLinkedResourses action)
        {
            var needMessageIcon = action.NeedMessageIcon;
            var needReplyMessageIcon = action.NeedReplyMessageIcon;
            var physicalApplicationPath = action.PhysicalApplicationPath;
            var linkedResources = new List<LinkedResource>();

            if (needMessageIcon)
            {
                // Path.Combine joins the paths, e.g. C:\app and images/CommentMessage.png; the
                // variable holds a file path, not the content id.
                var messageIconContentId = Path.Combine(physicalApplicationPath, MessageIconPath);
                linkedResources.Add(new LinkedResource(messageIconContentId, "image/jpeg")
                {
                    ContentId = MessageIconId
                });
            }

            if (needReplyMessageIcon)
            {
                var replyMessageIconContentId = Path.Combine(physicalApplicationPath, ReplyMessageIconPath);
                linkedResources.Add(new LinkedResource(replyMessageIconContentId, "image/jpeg")
                {
                    ContentId = ReplyMessageIconId
                });
            }

            return linkedResources;
        }
    }
}
