/*
 * Turns the rows of a user info query over the given aliases, limited to logon-enabled users, into
 * the list of users who should receive a message's notifications. The message creator is skipped,
 * the three enable columns are folded into one NotificationType, and a user is kept only if some
 * flag is set and the permission check on the message passes.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN;

internal sealed class GetTargetUsersHandler(IActionProcessor actionProcessor) : IActionHandler<GetTargetUsers, IList<TargetUser>>
{
    public IList<TargetUser> Invoke(GetTargetUsers action)
    {
        var aliases = action.Aliases;
        var messageId = action.MessageId;
        var messageCreatorId = action.MessageCreatorId;
        IList<TargetUser> targetUsers = new List<TargetUser>();

        var dataSet = actionProcessor.Process(new GetUserInfoDataSet(
            "iden.id",
            aliases,
            "u.logon_enabled = 1"));

        // The data set is read as a cursor; MoveNext at the loop end advances it for skipped rows
        // too, so each row is visited once.
        while (!dataSet.Eof)
        {
            var userId = (string)dataSet["user_id"];

            // Do not send notifications to the message creator
            if (!string.Equals(messageCreatorId, userId, StringComparison.OrdinalIgnoreCase))
            {
                var notificationFlags = default(NotificationType);

                // A column counts as enabled only when it equals Constants.One; for example,
                // digest and in-app set give DigestNotification | InAppNotification.
                if ((string)dataSet["enable_email_digest_notification"] == Constants.One)
                {
                    notificationFlags |= NotificationType.DigestNotification;
                }

                if ((string)dataSet["enable_immediate_notifications"] == Constants.One)
                {
                    notificationFlags |= NotificationType.ImmediateNotification;
                }

                if ((string)dataSet["enable_in_app_notifications"] == Constants.One)
                {
                    notificationFlags |= NotificationType.InAppNotification;
                }

                // The permission check runs only for users with at least one flag, so users who
                // enabled nothing cost no extra call.
                if (notificationFlags > default(NotificationType) &&
                    actionProcessor.Process(new CheckUserPermissions(userId, messageId)))
                {
                    var targetUser = new TargetUser
                    {
                        NotificationUserId = userId,
                        NotificationUserFullName = (string)dataSet["first_name", string.Empty] + Constants.Space + (string)dataSet["last_name", string.Empty],
                        NotificationUserAliasIdentityId = (string)dataSet["iden_id"],
                        NotificationEmailAddress = (string)dataSet["email", string.Empty],
                        NotificationFlags = notificationFlags
                    };
                    targetUsers.Add(targetUser);
                }
            }
            dataSet.MoveNext();
        }

        return targetUsers;
    }
}
