/*
 * Holds one notification recipient: the caller's user id plus the name, alias identity, email and
 * notification flags filled in from user data.
 */
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN
{
    internal class TargetUser
    {
        public string NotificationUserId { get; set; }
        public string NotificationUserFullName { get; set; }
        public string NotificationUserAliasIdentityId { get; set; }
        public string NotificationEmailAddress { get; set; }

        public NotificationType NotificationFlags { get; set; }
    }
}
