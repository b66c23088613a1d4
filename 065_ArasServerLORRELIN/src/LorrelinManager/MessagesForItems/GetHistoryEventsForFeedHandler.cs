/*
 * Asks the item service for one feed's history event list and returns it split into an array. It
 * returns null when the response has a fault or the list is empty. GetWhereAttributeHandler calls
 * this once per feed of an item and merges the results.
 */
using Aras.Server.Core;
using Aras.Mediator;
using System;
using System.Globalization;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems
{
    internal sealed class GetHistoryEventsForFeedHandler : IActionHandler<GetHistoryEventsForFeed, string[]>
    {
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;

        public GetHistoryEventsForFeedHandler(
            IGetItem getItem,
            IErrorLookup errorLookup
        )
        {
            _getItem = getItem;
            _errorLookup = errorLookup;
        }

        public string[] Invoke(GetHistoryEventsForFeed action)
        {
            FeedListItem feed = action.Feed;
            XmlDocument filter = BaseXml.CreateNewXMLDocument();
            // The feed's FeedType becomes the requested item type and FeedId its id. The request
            // reads only history_events and adds a feed_type child set to Board.
            filter.LoadXml(String.Format(CultureInfo.InvariantCulture, "<Item action='get' type='{0}' id='{1}' select='history_events'><feed_type>Board</feed_type></Item>", feed.FeedType, feed.FeedId));
            XmlDocument response = BaseXml.CreateNewXMLDocument();
            _getItem.GetItem(filter, response);
            if (!Soap.HasAnyFault(response))
            {
                var responseItem = Soap.GetNotNullResponseItem(response, _errorLookup);
                string history_events = XmlItem.GetItemProperty(responseItem, "history_events");
                if (!string.IsNullOrEmpty(history_events))
                {
                    // A value such as "Created|Promoted" yields {"Created", "Promoted"}. A "*"
                    // entry is kept as is; the caller reads it as all events.
                    return history_events.Split('|');
                }
            }

            return null;
        }
    }
}
