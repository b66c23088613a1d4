/*
 * Decides whether a history record should produce a notification task. The internal method wraps
 * the incoming and outgoing documents in an action. Its handler reads the history id and action
 * name from the request, loads history event lists from feeds and feed templates through a
 * parameterized SQL query, and hands the result to ParseHistoryEvents. Every step is dispatched
 * through IActionProcessor, and the same outDom is passed along the whole chain so the final step
 * can act on the response.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Implements IInternalMethod only as an adapter: it performs no checks and forwards to the
    /// action handler, which receives its dependencies through its constructor.
    /// </summary>
    internal class AddHistoryNotificationTask : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public AddHistoryNotificationTask(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        /// <summary>
        /// eventData is not used; both documents are passed on unchanged.
        /// </summary>
        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new AddHistoryNotificationTaskAction(inDom, outDom));
        }
    }

    internal sealed class AddHistoryNotificationTaskHandler : IActionHandler<AddHistoryNotificationTaskAction>
    {
        private readonly IInnovatorVariables _innovatorVariables;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public AddHistoryNotificationTaskHandler(IInnovatorVariables innovatorVariables, IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _innovatorVariables = innovatorVariables;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(AddHistoryNotificationTaskAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            // The variable defaults to "0", and because the comparison is ordinal, only the exact
            // text "1" disables notifications; "true" or "01" do not.
            if (string.Equals("1", _innovatorVariables.GetVariableValue("Force.Disable.LORRELIN.Notifications", "0"), StringComparison.Ordinal))
                return;

            string actionName;
            string historyId;
            var requestItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // The request item's id attribute is used as the history record id, and its action
            // property as the history action name.
            historyId = requestItem.GetAttribute("id");
            actionName = XmlItem.GetItemProperty(requestItem, "action");

            // If either value is null or empty, no query runs and outDom is left unchanged.
            if (!string.IsNullOrEmpty(historyId) && !string.IsNullOrEmpty(actionName))
            {
                // Loading must come before parsing, because the parse step works only on the data
                // set returned here.
                var data = _actionProcessor.Process(new GetDataFromDbForAddHistoryNotificationTask(actionName, historyId));
                _actionProcessor.Process(new ParseHistoryEvents(data, actionName, historyId, outDom));
            }
        }
    }

    internal sealed class GetDataFromDbForAddHistoryNotificationTaskHandler :
        IActionHandler<GetDataFromDbForAddHistoryNotificationTask, InnovatorDataSet>
    {
        private readonly IDatabase _database;
        private readonly IActionProcessor _actionProcessor;

        public GetDataFromDbForAddHistoryNotificationTaskHandler(IDatabase database, IActionProcessor actionProcessor)
        {
            _database = database;
            _actionProcessor = actionProcessor;
        }

        public InnovatorDataSet Invoke(GetDataFromDbForAddHistoryNotificationTask action)
        {
            var actionName = action.ActionName;
            var historyId = action.HistoryId;

            var sqlQuery = _actionProcessor.Process(new GetSqlQueryForAddHistoryNotificationTask());

            var database = _database.InnDatabase;
            // Both values are bound as string parameters instead of being spliced into the SQL
            // text.
            var queryParams = new InnovatorDBCommandParameterCollection
            {
                { "@historyId", InnovatorDataType.String, historyId },
                { "@historyActionName", InnovatorDataType.String, actionName }
            };

            return database.ExecuteSelectCommand(sqlQuery, queryParams);
        }
    }

    internal sealed record GetSqlQueryForAddHistoryNotificationTask : IAction<string>;
    
    internal sealed class GetSqlQueryForAddHistoryNotificationTaskHandler : IActionHandler<GetSqlQueryForAddHistoryNotificationTask, string>
    {
        public string Invoke(GetSqlQueryForAddHistoryNotificationTask action)
        {
            // Two branches joined by UNION ALL each return HISTORY_EVENTS with a SOURCE label. The
            // FEED rows come from discussion definitions that match the history container's
            // ITEM_CONFIG_ID. The FEEDTEMPLATE rows come from discussion templates on the
            // container's ITEMTYPE_ID. Both branches keep only REFERENCE 'this' and FEED_TYPE
            // 'Board', and UNION ALL keeps duplicate rows.
            return @"SELECT f.HISTORY_EVENTS, 'FEED' as SOURCE
FROM [HISTORY] h
INNER JOIN [HISTORY_CONTAINER] hc on h.SOURCE_ID = hc.ID
INNER JOIN [DISCUSSIONDEFINITION] dd on dd.ITEM_CONFIG_ID = hc.ITEM_CONFIG_ID
INNER JOIN [FEED] f on f.SOURCE_ID = dd.ID
WHERE h.ID = @historyId and
f.REFERENCE = N'this' and f.FEED_TYPE = N'Board'

UNION ALL

SELECT ft.HISTORY_EVENTS, 'FEEDTEMPLATE' as SOURCE
FROM innovator.HISTORY h
INNER JOIN innovator.HISTORY_CONTAINER hc on h.SOURCE_ID = hc.ID
INNER JOIN innovator.DISCUSSIONTEMPLATE dt on dt.SOURCE_ID = hc.ITEMTYPE_ID
INNER JOIN innovator.FEEDTEMPLATE ft on ft.SOURCE_ID = dt.ID
WHERE h.ID = @historyId and
ft.REFERENCE = N'this' and ft.FEED_TYPE = N'Board'";
        }
    }

    internal sealed class ParseHistoryEventsHandler : IActionHandler<ParseHistoryEvents>
    {
        private readonly IActionProcessor _actionProcessor;

        public ParseHistoryEventsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ParseHistoryEvents action)
        {
            var data = action.DataSet;
            var actionName = action.ActionName;
            var historyId = action.HistoryId;
            var outDom = action.OutDom;

            // ReadHistoryEvents fills these two lists in place; this handler only reads their
            // contents afterwards.
            var list = new System.Collections.Generic.List<string>();
            var templateList = new System.Collections.Generic.List<string>();
            _actionProcessor.Process(new ReadHistoryEvents(data, list, templateList));

            // The lists are not merged: if list has any entry, templateList is ignored, even when
            // list lacks the action. For example, list ["x"] with templateList [actionName]
            // creates no task.
            if (list.Count > 0)
            {
                if (_actionProcessor.Process(new IsHistoryEventsHasAction(list, actionName)))
                {
                    // The notification task request carries the same outDom that the internal
                    // method received.
                    _actionProcessor.Process(new CreateNotificationTask(historyId, outDom));
                }
            }
            else if (templateList.Count > 0)
            {
                if ( _actionProcessor.Process(new IsHistoryEventsHasAction(templateList, actionName)))
                {
                    _actionProcessor.Process(new CreateNotificationTask(historyId, outDom));
                }
            }
        }
    }
}
