/*
 * Handles a notification request by reading the request item, parsing its user_data property as an
 * XML item, and reading that item's target_users property as a JSON list of TargetUser. Users are
 * filtered by flag into immediate e-mail, digest and in-app groups, and one action is dispatched
 * per non-empty group. Each dispatch has its own try/catch, so a failure in one group does not
 * stop the next. After the outer try block, OnNotificationConvertCompleted is dispatched with the
 * request item's id and the last caught exception, or null when nothing failed.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed class ProcessLORRELINNotificationsHandler : IActionHandler<ProcessLORRELINNotificationsAction>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly IActionProcessor _actionProcessor;

        public ProcessLORRELINNotificationsHandler(
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ProcessLORRELINNotificationsAction action)
        {
            // Called outside the try block, so a missing request item throws before any completion
            // action is sent.
            XmlElement item = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

            #region [ Process notifications ]
            // Holds at most one exception; later catches overwrite earlier ones, so if both
            // immediate and in-app dispatches fail, only the in-app error reaches the completion
            // action.
            System.Exception exception = null;

            try
            {
                var innovator = new Innovator(_serverConnection);
                var userDataValue = XmlItem.GetItemProperty(item, "user_data");

                // An empty user_data is raised as an error, caught by the outer catch, and none of
                // the three groups is processed.
                if (string.IsNullOrEmpty(userDataValue))
                    throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_NoDataFound"));

                var doc = BaseXml.CreateNewXMLDocument();
                doc.LoadXml(userDataValue);

                XmlElement userDataItemNode = doc.DocumentElement;
                var targetUsersValue = XmlItem.GetItemProperty(userDataItemNode, "target_users");

                var allTargetUsers = JsonConvert.DeserializeObject<IList<TargetUser>>(targetUsersValue);

                // Process Email Notifications (Email)
                var targetUsers = allTargetUsers
                    .Where(user => user.NotificationFlags.HasFlag(NotificationType.ImmediateNotification))
                    .ToArray();

                try
                {
                    // An empty group is skipped without dispatching anything.
                    if (targetUsers.Length != 0)
                        _actionProcessor.Process(new CreateImmediateNotifications(userDataItemNode, targetUsers, innovator));
                }
                catch (System.Exception ex)
                {
                    exception = ex;
                }

                // Process Email Notifications (Email Digest)
                targetUsers = allTargetUsers
                    .Where(user => user.NotificationFlags.HasFlag(NotificationType.DigestNotification))
                    .ToArray();

                try
                {
                    if (targetUsers.Length != 0)
                        _actionProcessor.Process(new CreateEmailDigestNotificationEntries(userDataItemNode, targetUsers, innovator));
                }
                catch (System.Exception ex)
                {
                    exception = ex;
                }

                // Process In App Notifications
                targetUsers = allTargetUsers
                    .Where(user => user.NotificationFlags.HasFlag(NotificationType.InAppNotification))
                    .ToArray();

                try
                {
                    if (targetUsers.Length != 0)
                        _actionProcessor.Process(new CreateInAppNotifications(userDataItemNode, targetUsers, innovator));
                }
                catch (System.Exception ex)
                {
                    exception = ex;
                }

            }
            catch (System.Exception ex)
            {
                // Catches failures in parsing user_data or target_users, so these errors also
                // reach the completion action instead of escaping.
                exception = ex;
            }
            #endregion

            // The id attribute of the request item ties the completion report back to the request
            // being processed.
            _actionProcessor.Process(new OnNotificationConvertCompleted(item.GetAttribute("id"), exception));
        }
    }
}
