/*
 * Sends one digest email for each distinct user in SSVCEMAILDIGESTENTRY and then clears that
 * table. It reads the distinct user ids and item type ids, populates the users, then fetches each
 * user's collected messages and sends them as a DigestNotification. Entries of users whose send
 * failed are kept by ClearCollectedDigestEntries, and then the last digest time preference is
 * updated. Whatever happens, OnNotificationConvertCompleted receives the request id and the last
 * exception caught, or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN
{
    internal sealed class CreateSendEmailDigestHandler : IActionHandler<CreateSendEmailDigestAction>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;
        private readonly IDatabase _database;
        private readonly IActionProcessor _actionProcessor;
        private readonly IInnovatorContext _contextII;
        private readonly ILogonUserInfo _logonUserInfo;

        public CreateSendEmailDigestHandler(IErrorLookup errorLookup, IServerConnection serverConnection, IDatabase database, IInnovatorContext contextII, ILogonUserInfo logonUserInfo,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
            _database = database;
            _contextII = contextII;
            _logonUserInfo = logonUserInfo;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateSendEmailDigestAction action)
        {
            var request = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
            // Holds only the latest failure: a later user's failure overwrites an earlier one, and
            // the loop goes on to the remaining users.
            Exception exception = null;

            try
            {
                var failedMessagesIds = new List<string>();
                var innovator = new Innovator(_serverConnection);

                var targetUsers = GetDistinctDataFromDigestEntry("notification_user_id", userId => new TargetUser
                {
                    NotificationUserId = userId
                }, _database.InnDatabase);

                // With no users, the clear still runs with an empty failed list, which empties the
                // table, and the preference is still updated.
                if (targetUsers.Count > 0)
                {
                    _actionProcessor.Process(new PopulateUsers(targetUsers));
                    var applicationPath = _contextII.PhysicalApplicationPath;

                    // Item type ids are read once and passed unchanged to every user's send.
                    var itemTypes = GetDistinctDataFromDigestEntry("item_type_id", itemTypeId => itemTypeId, _database.InnDatabase);

                    foreach (var user in targetUsers)
                    {
                        XmlNode[] collectedMessages = null;
                        try
                        {
                            collectedMessages = _actionProcessor.Process(
                                    new GetMessagesForDigest(user, innovator))
                                .SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item")
                                .Cast<XmlNode>()
                                .ToArray();

                            // A user whose entries the get does not return gets no empty digest.
                            if (collectedMessages.Length == 0)
                            {
                                continue;
                            }

                            _actionProcessor.Process(
                                new SendEmailNotification(
                                    NotificationType.DigestNotification,
                                    new[] { user },
                                    collectedMessages,
                                    _logonUserInfo.ArasUserId,
                                    applicationPath,
                                    itemTypes));
                        }
                        catch (Exception ex)
                        {
                            // If the get itself threw, collectedMessages is still null, so no ids
                            // are kept for that user and its entries are cleared with the rest.
                            if (collectedMessages != null)
                            {
                                // These ids become the rows the clear step copies back, so the
                                // failed user's entries stay in the table.
                                failedMessagesIds.AddRange(collectedMessages.Select(node => node.Attributes["id"].Value));
                            }

                            exception = ex;
                        }
                    }
                }

                // Runs after the loop, so failures for single users do not stop the clear. An
                // exception here skips the preference update and lands in the outer catch.
                _actionProcessor.Process(new ClearCollectedDigestEntries(failedMessagesIds, _database.InnDatabase, _errorLookup));
                _actionProcessor.Process(new UpdateLastDigestDatePreference(innovator));
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Sits outside the try, so completion is reported on success and on failure alike.
            _actionProcessor.Process(new OnNotificationConvertCompleted(request.GetAttribute("id"), exception));
        }

        /// <summary>
        /// Reads one column's distinct values under an exclusive table lock, casts each value to
        /// string and keeps only the handler's non-null results, in the order the reader returns
        /// them.
        /// </summary>
        private static IList<T> GetDistinctDataFromDigestEntry<T>(string propertyName, Func<string, T> handler, IInnovatorDatabase db)
        {
            var result = new List<T>();
            var queryGetDistinctDataFromDigestEntry = @"
SELECT DISTINCT {0}
FROM [innovator].[SSVCEMAILDIGESTENTRY]
WITH (TABLOCKX)";

            // The column name is spliced into the SQL text rather than passed as a parameter, so
            // it goes through QuoteName.
            var query = string.Format(CultureInfo.InvariantCulture,
                queryGetDistinctDataFromDigestEntry, db.QuoteName(propertyName));

            var dataSet = db.ExecuteSelectCommand(query, null);

            while (!dataSet.Eof)
            {
                var propertyValue = (string)dataSet[propertyName];
                var resultData = handler(propertyValue);
                if (resultData != null)
                {
                    result.Add(resultData);
                }

                dataSet.MoveNext();
            }

            return result;
        }
    }
}
