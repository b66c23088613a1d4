/*
 * Fills in notification details on the target users of a PopulateUsers action. It asks for one
 * user-info dataset covering all the users' ids in a single call, then walks its rows. Each row is
 * matched back to its TargetUser by user id, which then gets its notification flags, full name,
 * alias identity id and email. Users with no row keep their current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN
{
    internal sealed class PopulateUsersHandler : IActionHandler<PopulateUsers>
    {
        private readonly IActionProcessor _actionProcessor;

        public PopulateUsersHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(PopulateUsers action)
        {
            var targetUsers = action.TargetUsers;
            var rs = _actionProcessor.Process(
                new GetUserInfoDataSet(
                    "u.id", 
                    targetUsers.Select(user => user.NotificationUserId).ToArray()));

            // Rows are read in order until Eof, advancing once after each one is processed.
            while (!rs.Eof)
            {
                ProcessUserRecord(rs, targetUsers);
                rs.MoveNext();
            }
        }

        private static void ProcessUserRecord(IInnovatorDataSet rs, IEnumerable<TargetUser> targetUsers)
        {
            var userId = (string)rs["user_id"];
            // Single throws when a row's user_id matches no target user or more than one, for
            // example when the same id was listed twice.
            var targetUser = targetUsers.Single(user => user.NotificationUserId == userId);
            // Flags are rebuilt from the row, replacing whatever the user held before.
            targetUser.NotificationFlags = GetNotificationFlags(rs);
            PopulateTargetUser(rs, targetUser);
        }

        private static NotificationType GetNotificationFlags(IInnovatorDataSet rs)
        {
            // A flag is set only when its column is exactly "1"; digest "1", immediate "0" and
            // in-app "1" give DigestNotification | InAppNotification.
            var notificationFlags = default(NotificationType);
            if ((string)rs["enable_email_digest_notification"] == "1")
            {
                notificationFlags |= NotificationType.DigestNotification;
            }

            if ((string)rs["enable_immediate_notifications"] == "1")
            {
                notificationFlags |= NotificationType.ImmediateNotification;
            }

            if ((string)rs["enable_in_app_notifications"] == "1")
            {
                notificationFlags |= NotificationType.InAppNotification;
            }

            return notificationFlags;
        }

        private static void PopulateTargetUser(IInnovatorDataSet rs, TargetUser targetUser)
        {
            // Missing names default to empty, so a user with neither name gets a single space.
            targetUser.NotificationUserFullName = (string)rs["first_name", string.Empty] +
                                                  " " + (string)rs["last_name", string.Empty];
            // Unlike the name and email columns, iden_id is read with no default value.
            targetUser.NotificationUserAliasIdentityId = (string)rs["iden_id"];
            targetUser.NotificationEmailAddress = (string)rs["email", string.Empty];
        }
    }
}
