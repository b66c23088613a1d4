/*
 * Handles mediator actions for LORRELIN notifications: it sorts history-event rows into feed and
 * feed-template lists, turns a history SecureMessage into a notification task through a server
 * method, and tests an action against a configured event list. It also blocks a digest send until
 * an admin switch and a time interval allow it, and deletes the current user's notification
 * messages. The two IInternalMethod classes only wrap their input documents in an action and pass
 * it to IActionProcessor. CreateNotificationTaskHandler gets its history item by sending a
 * GetHistorySecureMessage action, the action type GetHistorySecureMessageHandler answers, through
 * that same processor. The list handlers fill or read lists carried in the action itself, so their
 * results reach the caller through those lists rather than a return value.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Mailing.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.I18NUtils;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Event to handle VC_ReadHistoryEvents
    /// </summary>
    internal sealed class ReadHistoryEventsHandler : IActionHandler<ReadHistoryEvents>
    {
        /// <summary>
        /// Compared against each row's SOURCE column; any other value, including an empty or
        /// missing source, sends the row's events to the template list.
        /// </summary>
        private const string FeedType = "FEED";

        public void Invoke(ReadHistoryEvents action)
        {
            IInnovatorDataSet dataSet = action.DataSet;
            List<string> feedHistoryEvents = action.FeedHistoryEvents;
            List<string> feedTemplateHistoryEvents = action.FeedTemplateHistoryEvents;
            int rowsNumber = dataSet.RowsNumber;

            // With no rows the loop is skipped and both lists are left as the caller passed them.
            if (rowsNumber != 0)
            {
                // Reads rows until Eof; the MoveNext at the end of each pass is what advances the
                // cursor, so without it the loop never ends.
                while (!dataSet.Eof)
                {
                    // A null column becomes an empty string, so rows without events fall through
                    // the check below and add nothing.
                    string historyEventsString = dataSet.GetValue<string>("HISTORY_EVENTS") ?? string.Empty;
                    string source = dataSet.GetValue<string>("SOURCE") ?? string.Empty;

                    if (!string.IsNullOrEmpty(historyEventsString))
                    {
                        // Splits on '|', keeping empty segments, so "add|update" gives two events
                        // and "add||" gives "add" and two empty strings.
                        string[] historyEvents = historyEventsString.Split('|');

                        // Every piece is appended in order with no de-duplication, so the same
                        // event from two rows appears twice.
                        foreach (string action2 in historyEvents)
                        {
                            // if action event is must be accepted from FEED table add it to feedHistoryEvents, if action event is must be accepted from FEED\TEMPLATE table add it to feedTemplateHistoryEvents
                            if (source == FeedType)
                            {
                                feedHistoryEvents.Add(action2);
                            }
                            else
                            {
                                feedTemplateHistoryEvents.Add(action2);
                            }
                        }

                        if (historyEvents.Length == 0 && source == FeedType)
                        {
                            feedHistoryEvents.Add(string.Empty);
                        }
                    }

                    dataSet.MoveNext();
                }
            }
        }
    }
    /// <summary>
    /// Event to handle VC_CreateNotificationTask
    /// </summary>
    internal sealed class CreateNotificationTaskHandler : IActionHandler<CreateNotificationTask>
    {
        private readonly ICacheMethod _cacheMethod;
        private readonly IMethodEvaluator _methodEvaluator;
        private readonly IActionProcessor _actionProcessor;

        public CreateNotificationTaskHandler(
            ICacheMethod _cacheMethod,
            IMethodEvaluator _methodEvaluator,
            IActionProcessor _actionProcessor)
        {
            this._cacheMethod = _cacheMethod;
            this._methodEvaluator = _methodEvaluator;
            this._actionProcessor = _actionProcessor;
        }

        public void Invoke(CreateNotificationTask action)
        {
            string historyId = action.HistoryId;
            System.Xml.XmlDocument outDom = action.OutDom;

            // The SecureMessage element returned for the history id belongs to another document,
            // so it is deep-imported before being appended as the new document's root.
            System.Xml.XmlElement item = _actionProcessor.Process(new GetHistorySecureMessage(historyId));
            System.Xml.XmlDocument historyDom = BaseXml.CreateNewXMLDocument();
            System.Xml.XmlNode historyDomItem = historyDom.ImportNode(item, deep: true);
            historyDom.AppendChild(historyDomItem);

            // The method is found by name in the method cache, and its id is then used to fetch
            // the info needed to run it.
            var methodId = _cacheMethod.GetMethodIdByName(method_name: "VCN_CreateLORRELINNotificationTask");

            CacheMethodInfo methodInfo = _cacheMethod.GetMethodInfo(methodId);
            // The method writes its response into this document, which starts as a bare
            // placeholder element.
            System.Xml.XmlDocument methodResult = BaseXml.CreateNewXMLDocument("<empty/>");
            _ = _methodEvaluator.ExecuteMethod(methodInfo, historyDom, methodResult, default, null, default);
            System.Xml.XmlElement result = Soap.GetResultNodeFromResponse(methodResult);

            // Only the text content of the result node is copied into outDom; InnerText joins the
            // text of all descendants and drops their markup.
            Soap.SetResult(outDom, result.InnerText);
        }
    }
    /// <summary>
    /// Get secure message for specified history id
    /// </summary>
    internal sealed class GetHistorySecureMessageHandler : IActionHandler<GetHistorySecureMessage, System.Xml.XmlElement>
    {
        private readonly IServerConnection _serverConnection;
        private readonly IErrorLookup _errorLookup;

        public GetHistorySecureMessageHandler(
            IServerConnection serverConnection,
            IErrorLookup errorLookup)
        {
            _serverConnection = serverConnection;
            _errorLookup = errorLookup;
        }

        public System.Xml.XmlElement Invoke(GetHistorySecureMessage action)
        {
            string historyId = action.HistoryId;
            // Builds a get request for the SecureMessage item with the history id as its id, sent
            // over the injected server connection.
            var item = new Innovator(_serverConnection).newItem("SecureMessage", "get");
            item.setAttribute("id", historyId);
            Item result = item.apply();
            if (Soap.HasAnyFault(result.dom))
            {
                // The looked-up message is formatted with the history id and the fault text as its
                // arguments.
                throw new InnovatorServerException(System.String.Format(CultureInfo.InvariantCulture, _errorLookup.Lookup("LORRELIN_FailedToGetHistorySecureMessage"), historyId, Soap.GetFaultString(result.dom)));
            }

            return Soap.GetNotNullRequestItem(result.dom, _errorLookup);
        }
    }

    /// <summary>
    /// If specified action present in configured administrative history events, return true; otherwise false
    /// </summary>
    internal sealed class IsHistoryEventsHasActionHandler : IActionHandler<IsHistoryEventsHasAction, bool>
    {
        public bool Invoke(IsHistoryEventsHasAction action)
        {
            List<string> historyEvents = action.Source;
            string action2 = action.Action;

            // The first matching entry returns true; an empty list returns false.
            foreach (string historyEvent in historyEvents)
            {
                // check if all action events present in current administrative history events
                if (string.Equals(historyEvent, "*", StringComparison.Ordinal))
                {
                    return true;
                }

                // check if specific action event exist in current administrative history events
                if (string.Equals(historyEvent, action2, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Validate SSVCNDQ queue processor
    /// </summary>
    internal class CheckSendSchedule : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public CheckSendSchedule(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object? eventData)
        {
            // Both documents travel in the action so the handler can read the request and write
            // the pass-through result.
            _actionProcessor.Process(new CheckSendScheduleAction(inDom, outDom));
        }
    }

    /// <summary>
    /// Validate SSVCNDQ queue processor
    /// </summary>
    internal sealed class CheckSendScheduleHandler : IActionHandler<CheckSendScheduleAction>
    {
        private readonly IInnovatorVariables _innovatorVariables;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;
        private readonly IGetItem _getItem;
        private readonly IServerConnection _serverConnection;

        public CheckSendScheduleHandler(
            IInnovatorVariables innovatorVariables,
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor,
            IGetItem getItem,
            IServerConnection serverConnection
            )
        {
            _innovatorVariables = innovatorVariables;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
            _getItem = getItem;
            _serverConnection = serverConnection;
        }

        public void Invoke(CheckSendScheduleAction action)
        {
            System.Xml.XmlDocument inDom = action.InDom;
            System.Xml.XmlDocument outDom = action.OutDom;

            // Ensure notifications are not disabled
            string disabledByAdmin = _innovatorVariables.GetVariableValue("Force.Disable.LORRELIN.Notifications", "0");
            if (string.Equals("1", disabledByAdmin, StringComparison.Ordinal))
            {
                throw new OperationCanceledException(_errorLookup.Lookup("LORRELINNotifications_DisabledByAdmin"));
            }

            // Ensure current time is on/past the sending time
            Item maillingPreference = _actionProcessor.Process(new GetGeneralLORRELINNotificationPreferences());
            // The interval is parsed with the invariant culture, so a decimal point is expected
            // regardless of the server locale.
            double secondsToAdd = Convert.ToDouble(maillingPreference.getProperty("time_digest_interval"), CultureInfo.InvariantCulture) ;
            // A value too large for a double parses as infinity rather than failing, so it is
            // turned into an overflow error here.
            if (double.IsInfinity(secondsToAdd))
            {
                throw new System.OverflowException("Value was either too large or too small for a Double.");
            }

            string? secSchedLastDigestTime = maillingPreference.getProperty("last_scheduled_digest_time_date");
            // if last scheduled digest time is empty, use the creation time of the conversion task instead
            if (string.IsNullOrEmpty(secSchedLastDigestTime))
            {
                // The ConversionTask is looked up by the id attribute of the incoming request
                // item.
                System.Xml.XmlElement? item = Soap.GetNotNullRequestItem(inDom, _errorLookup);

                var inDom1 = BaseXml.CreateNewXMLDocument();
                var outDom1 = BaseXml.CreateNewXMLDocument();
                // Selecting only created_on limits the response to the one property read below.
                inDom1.LoadXml("<Item type='ConversionTask' action='get' select='created_on' />");
                inDom1.DocumentElement!.SetAttribute("id", item.GetAttribute("id"));
                _getItem.GetItem(inDom1, outDom1);

                // Replaces the request item with the ConversionTask from the response, whose
                // created_on becomes the start of the interval.
                item = Soap.GetNotNullResponseItem(outDom1, _errorLookup);
                secSchedLastDigestTime = XmlItem.GetItemProperty(item, "created_on");
            }

            Innovator innovator = new(_serverConnection);
            DateTime lastSchedDigest = DateTimeConverter.ParseFromLocal(null, secSchedLastDigestTime);
            string timezoneId = innovator.getI18NSessionContext().GetTimeZone();
            // The current UTC time is written in the session time zone and parsed back the same
            // way as the last digest time, so both values are compared in the same form.
            string currentTime = DateTimeConverter.ToLocalString(timezoneId, DateTime.UtcNow);
            var currentTimeDateTime = DateTimeConverter.ParseFromLocal(null, currentTime);
            // The interval value is added as hours: with an interval of 24 and a last digest at
            // 08:00, sending is allowed from 08:00 the next day.
            if (currentTimeDateTime < lastSchedDigest.AddHours(secondsToAdd))
            {
                throw new OperationCanceledException(_errorLookup.Lookup("LORRELINNotifications_NotScheduledTimeForDigest"));
            }
            // On success the input is copied unchanged into the output; every failure path leaves
            // by throwing instead.
            outDom.LoadXml(inDom.OuterXml);
        }
    }

    /// <summary>
    /// Clear all lorrelin messages(notifications) for current user
    /// </summary>
    internal class ClearLORRELINNotificationMessagesForUser : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;
        public ClearLORRELINNotificationMessagesForUser(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object? _eventData)
        {
            _actionProcessor.Process(new ClearLORRELINNotificationMessagesForUserAction());
        }
    }

    /// <summary>
    /// Request to clear all lorrelin messages(notifications) for current user
    /// </summary>
    internal sealed record ClearLORRELINNotificationMessagesForUserAction : IAction;

    /// <summary>
    /// Clear all lorrelin messages(notifications) for current user
    /// </summary>
    internal sealed class ClearLORRELINNotificationMessagesForUserHandler : IActionHandler<ClearLORRELINNotificationMessagesForUserAction>
    {
        private readonly IIdentityModule _identity;
        private readonly IErrorLookup _errorLookup;
        private readonly ISecurityPermissions _secPermissions;
        private readonly IDelete _deleteItem;

        public ClearLORRELINNotificationMessagesForUserHandler(
            IIdentityModule identity,
            IErrorLookup errorLookup,
            ISecurityPermissions secPermissions,
            IDelete deleteItem)
        {
            _identity = identity;
            _errorLookup = errorLookup;
            _secPermissions = secPermissions;
            _deleteItem = deleteItem;
        }

        public void Invoke(ClearLORRELINNotificationMessagesForUserAction action)
        {
            // Returns a comma-separated list of the current user's alias identities.
            string userAliasIdentifires = _identity.GetUserAliases(string.Empty);

            if (string.IsNullOrEmpty(userAliasIdentifires))
            {
                // An empty alias list is reported as no items found of type "Alias".
                throw new InnovatorServerException(_errorLookup.Lookup("GetItem_NoItemsFound", "Alias"));
            }

            // Only the first alias is used, e.g. "A1,B2" gives "A1", so messages targeted at later
            // aliases are left in place.
            userAliasIdentifires = userAliasIdentifires.Split(',')[0];

            // Administrators rights apply only inside this block; the returned object is disposed
            // when it ends.
            using (_ = _secPermissions.GrantIdentity(SysIdentities.Administrators))
            {
                System.Xml.XmlDocument outDom = BaseXml.CreateNewXMLDocument();
                System.Xml.XmlDocument inDom1 = BaseXml.CreateNewXMLDocument();
                inDom1.LoadXml("<Item type=\"LORRELIN Notification Message\" action=\"delete\" />");
                // Single quotes are doubled so a quote in the id cannot end the literal early,
                // e.g. ab'c becomes ab''c inside target='…'.
                inDom1.DocumentElement!.SetAttribute("where", "target='" + userAliasIdentifires.Replace("'", "''", StringComparison.Ordinal) + "'");
                _deleteItem.DeleteItem(inDom1, outDom);
                // The delete reports failure as a fault in outDom rather than by throwing, so it
                // is checked and raised here.
                if (Soap.HasAnyFault(outDom))
                {
                    throw new InnovatorServerException(outDom);
                }
            }
        }
    }
}
