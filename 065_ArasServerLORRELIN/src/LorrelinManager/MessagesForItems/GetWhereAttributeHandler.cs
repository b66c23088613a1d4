/*
 * Builds the SQL where clause that limits an item's SecureMessage query to ordinary messages plus
 * the History messages its feeds ask for. It sends GetHistoryEventsForFeed for each feed in the
 * item's aggregation data and merges the returned event names. It then picks one of three clause
 * forms, with table names taken from the database. GetMessagesForVersionHandler puts the result
 * into the request's where attribute.
 */
using Aras.Server.Core;
using Aras.Mediator;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class GetWhereAttributeHandler : IActionHandler<GetWhereAttribute, string>
    {
        private readonly IDatabase _db;
        private readonly IActionProcessor _actionProcessor;

        public GetWhereAttributeHandler(
            IDatabase db,
            IActionProcessor actionProcessor
        )
        {
            _db = db;
            _actionProcessor = actionProcessor;
        }

        public string Invoke(GetWhereAttribute action)
        {
            ItemForMessages item = action.Item;
            var isAllFind = false;
            var historyEvents = new List<string>();
            // Feeds that return null add nothing. The first feed whose list holds "*" stops the
            // loop, because every History message is then allowed and later feeds cannot widen
            // that.
            foreach (FeedListItem feed in item.AggregationData.FeedList)
            {
                string[] result = _actionProcessor.Process<string[]>(new GetHistoryEventsForFeed(feed));
                if (result != null)
                {
                    if (result.Contains("*"))
                    {
                        isAllFind = true;
                        break;
                    }

                    foreach (string hevent in result)
                    {
                        // Keeps first-seen order without repeats; for example, feeds returning {A,
                        // B} and {B, C} give {A, B, C}.
                        if (!historyEvents.Contains(hevent))
                        {
                            historyEvents.Add(hevent);
                        }
                    }
                }
            }

            if (isAllFind)
            {
                // Wildcard case: any History message whose id appears in the History table is
                // included, along with Markup, Manual, Video, Audio and unclassified messages.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "({0}.CLASSIFICATION in ('Markup', 'Manual', 'Video', 'Audio') or {0}.CLASSIFICATION is null)" +
                    " or ({0}.CLASSIFICATION = 'History' AND {0}.ID in (SELECT ID FROM {1}))",
                    _db.InnDatabase.GetTableName("SecureMessage"),
                    _db.InnDatabase.GetTableName("History")
                );
            }
            else if (historyEvents.Count > 0)
            {
                // GetStringForRequest turns the collected event names into the text placed inside
                // the IN list for the History ACTION column.
                string requestedSecurityActions = _actionProcessor.Process<string>(new GetStringForRequest(historyEvents));
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "({0}.CLASSIFICATION in ('Markup', 'Manual', 'Video', 'Audio') or {0}.CLASSIFICATION is null)" +
                    " or ({0}.CLASSIFICATION = 'History' AND {0}.ID in (SELECT ID FROM {1} as h where h.[ACTION] in ({2})))",
                    _db.InnDatabase.GetTableName("SecureMessage"),
                    _db.InnDatabase.GetTableName("History"),
                    requestedSecurityActions
                );
            }
            else
            {
                // No feed named any event, so History messages are excluded. The second condition
                // still admits a null classification, which the first condition already allows.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "({0}.CLASSIFICATION in ('Markup', 'Manual', 'Video', 'Audio') or {0}.CLASSIFICATION is null)" +
                    " AND ({0}.CLASSIFICATION is null or {0}.CLASSIFICATION <> 'History')",
                    _db.InnDatabase.GetTableName("SecureMessage")
                );
            }
        }
    }
}
