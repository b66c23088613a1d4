/*
 * Sends one HTML notification email to each target user, from the sender named in the action. It
 * looks up the sender's User item and returns without sending when the sender has no email, no
 * target has an email, or the sender address is malformed. Otherwise it loads the general
 * notification preferences, picks a subject and body format by notification type, and builds the
 * body once. Each user with a valid address gets a separate message with inline icon images,
 * passed to the SMTP setup action. A failure for one user does not stop the others; the last
 * failure is rethrown after all users are tried.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Mailing.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace Aras.Server.LORRELIN
{
    internal sealed class SendEmailNotificationHandler : IActionHandler<SendEmailNotification>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly Innovator _innovator;

        public SendEmailNotificationHandler(IActionProcessor actionProcessor, IServerConnection serverConnection)
        {
            _actionProcessor = actionProcessor;
            _innovator = new Innovator(serverConnection);
        }

        public void Invoke(SendEmailNotification action)
        {
            var fromUser = GetFromUser(action.FromUserId);
            var fromAddr = fromUser.getProperty("email");

            if (IsInvalidEmail(fromAddr, action.TargetUsers))
            {
                return;
            }

            var fromAddress = CreateMailAddress(fromAddr, fromUser);

            if (fromAddress == null)
            {
                return;
            }

            var notificationPreferences = _actionProcessor.Process(new GetGeneralLORRELINNotificationPreferences());
            (var msgSubject, var messageBodyFormat) = GetNotificationDetails(action.NotificationType, notificationPreferences);

            var messageBody = _actionProcessor.Process(new Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.GenerateMessageBody(messageBodyFormat, action.Messages, action.ItemTypeIds));

            // Each message must have a message_is_reply node; the message icon is needed when any
            // message is not a reply and the reply icon when any message is one.
            var needMessageIcon = action.Messages.Any(message => message.SelectSingleNode("message_is_reply").InnerText != "1");
            var needReplyMessageIcon = action.Messages.Any(message => message.SelectSingleNode("message_is_reply").InnerText == "1");

            // The last failure is passed through each ProcessTargetUser call so that later users
            // are still tried.
            Exception lastException = null;
            foreach (var targetUser in action.TargetUsers)
            {
                lastException = ProcessTargetUser(targetUser, fromAddress, msgSubject, messageBody, needMessageIcon, needReplyMessageIcon, action.PhysicalApplicationPath, lastException);
            }
            if (lastException != null)
            {
                throw lastException;
            }
        }

        private Item GetFromUser(string fromUserId)
        {
            return _actionProcessor.Process(new FindFromUser(fromUserId));
        }

        /// <summary>
        /// Returns true when there is no sender email or no target user has an address, so no
        /// message could be sent.
        /// </summary>
        private static bool IsInvalidEmail(string fromAddr, TargetUser[] targetUsers)
        {
            return string.IsNullOrEmpty(fromAddr) || targetUsers.All(user => string.IsNullOrEmpty(user.NotificationEmailAddress));
        }

        /// <summary>
        /// Any type other than ImmediateNotification, including combined flags, uses the digest
        /// subject and body format.
        /// </summary>
        private static (string msgSubject, string messageBodyFormat) GetNotificationDetails(NotificationType notificationType, Item preferences)
        {
            return notificationType == NotificationType.ImmediateNotification
                ? (preferences.getProperty("subject_single_notifications"), preferences.getProperty("desc_single_notifications"))
                : (preferences.getProperty("subject_digest_notifications"), preferences.getProperty("desc_digest_notifications"));
        }

        /// <summary>
        /// Builds the sender address with the display name "first last"; a null return makes Invoke
        /// stop without sending.
        /// </summary>
        private static MailAddress CreateMailAddress(string fromAddr, Item fromUser)
        {
            try
            {
                var displayName = fromUser.getProperty("first_name") + " " + fromUser.getProperty("last_name");
                return new MailAddress(fromAddr, displayName, Encoding.UTF8);
            }
            catch (FormatException)
            {
                // ignore this exception and skip sending
                return null;
            }
        }

        /// <summary>
        /// Returns the exception passed in unchanged, or the new one when building or sending this
        /// user's message fails.
        /// </summary>
        private Exception ProcessTargetUser(TargetUser targetUser, MailAddress msgFrom, string msgSubject, string messageBody, bool needMessageIcon, bool needReplyMessageIcon, string physicalApplicationPath, Exception lastException)
        {
            // Skip users without email
            if (string.IsNullOrEmpty(targetUser.NotificationEmailAddress))
            {
                return lastException;
            }

            MailAddress msgTo;
            try
            {
                msgTo = new MailAddress(targetUser.NotificationEmailAddress, targetUser.NotificationUserFullName, Encoding.UTF8);
            }
            catch (FormatException)
            {
                // ignore this exception and skip sending
                return lastException;
            }

            using (MailMessage msg = new MailMessage(msgFrom, msgTo))
            {
                msg.Subject = msgSubject;
                AlternateView alternateHtmlView = null;
                List<LinkedResource> linkedImages = null;

                try
                {
                    alternateHtmlView = AlternateView.CreateAlternateViewFromString(messageBody, Encoding.UTF8, "text/html");
                    // Images are fetched for each message because the finally block disposes them
                    // after that message.
                    linkedImages = _actionProcessor.Process(new GenerateLinkedResourses(needMessageIcon, needReplyMessageIcon, physicalApplicationPath));
                    foreach (LinkedResource resource in linkedImages)
                    {
                        alternateHtmlView.LinkedResources.Add(resource);
                    }

                    msg.AlternateViews.Add(alternateHtmlView);
                    _actionProcessor.Process(new Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail.SetupSmtpToSendMail(msg, true));
                }
                catch (Exception ex)
                {
                    // Only the most recent failure is kept; earlier ones are overwritten.
                    lastException = ex;
                }
                finally
                {
                    // The view and images are disposed whether or not sending succeeded, before
                    // the using block disposes the message.
                    alternateHtmlView?.Dispose();
                    linkedImages?.ForEach(resource => resource?.Dispose());
                }
                return lastException;
            }
        }
    }
}
