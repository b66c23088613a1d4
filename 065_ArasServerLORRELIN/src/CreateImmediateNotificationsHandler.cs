/*
 * Sends one immediate e-mail for a message to a set of target users. It asks the action processor
 * to build a digest-entry node from the message, reads that node's item_type_id, then dispatches a
 * SendEmailNotification carrying the node, the users, the logged-on user's id and the physical
 * application path. No result is returned, and nothing is written back to the message.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN
{
    internal sealed class CreateImmediateNotificationsHandler : IActionHandler<CreateImmediateNotifications>
    {
        private readonly IInnovatorContext _context;
        private readonly Core.Abstractions.Internal.ILogonUserInfo _logonUserInfo;
        private readonly IActionProcessor _actionProcessor;

        public CreateImmediateNotificationsHandler(
            IInnovatorContext context,
            Core.Abstractions.Internal.ILogonUserInfo logonUserInfo,
            IActionProcessor actionProcessor)
        {
            _context = context;
            _logonUserInfo = logonUserInfo;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateImmediateNotifications action)
        {
            var messageNd = action.MessageNd;
            var targetUsers = action.TargetUsers;

            // Passing null as the target user leaves notification_user_id empty in the built node,
            // because one shared node is sent for all of targetUsers.
            var emailMsgItemNd = _actionProcessor.Process(new GetEmailDigestNotificationEntryNode(messageNd, null));

            // The type id is read from the built node, which copied it from the message, and is
            // passed as a one-element array alongside the one-element node array.
            string featureId = XmlItem.GetItemProperty(emailMsgItemNd, "item_type_id");
            string physicalApplicationPath = _context.PhysicalApplicationPath;

            _actionProcessor.Process(new SendEmailNotification(
                NotificationType.ImmediateNotification,
                targetUsers,
                [emailMsgItemNd],
                _logonUserInfo.ArasUserId,
                physicalApplicationPath,
                [featureId]));
        }
    }
}
