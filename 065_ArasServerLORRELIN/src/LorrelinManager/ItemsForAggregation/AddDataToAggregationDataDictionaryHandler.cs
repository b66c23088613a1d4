/*
 * Merges a batch of item nodes into a dictionary of aggregation data keyed by each node's id
 * attribute, recording which feed supplied the item and which file selectors apply. One
 * FeedListItem, built from the feed node, is shared by every item in the batch. An existing entry
 * gains only the feeds and selectors whose ids it lacks, while a new entry gets its own copy of
 * the selector list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Attributes;
using Aras.Server.Core;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsForAggregation
{
    [ArasSingleExecution]
    internal sealed class AddDataToAggregationDataDictionaryHandler : IActionHandler<AddDataToAggregationDataDictionary>
    {
        public void Invoke(AddDataToAggregationDataDictionary action)
        {
            var aggrDataDict = action.AggrDataDict;
            var list = action.List;
            var feedNode = action.FeedNode;
            var fileSelectors = action.FileSelectors;

            var feedItem = new FeedListItem
            {
                FeedId = XmlItem.GetItemProperty(feedNode, "id"),
                FeedType = feedNode.SelectSingleNode("id").Attributes[@"type"].Value
            };

            foreach (XmlNode itemNode in list)
            {
                var aggrData = new AggregationData();
                var id = itemNode.Attributes[@"id"].Value;

                if (aggrDataDict.ContainsKey(id))
                {
                    // Feeds are deduplicated by ordinal FeedId comparison; for example, a second
                    // batch from feed A for the same item id adds nothing, while an empty FeedList
                    // makes All true, so the feed is added.
                    if (aggrDataDict[id].FeedList.All(feed => string.CompareOrdinal(feed.FeedId, feedItem.FeedId) != 0))
                    {
                        aggrDataDict[id].FeedList.Add(feedItem);
                    }

                    // Selectors are merged one at a time by FileSelectorId, so duplicates within
                    // this batch are also skipped once the first is added.
                    foreach (FileselectorItem fsItem in fileSelectors)
                    {
                        if (
                            aggrDataDict[id].FileSelectors.All(
                                fs => string.CompareOrdinal(fs.FileSelectorId, fsItem.FileSelectorId) != 0))
                        {
                            aggrDataDict[id].FileSelectors.Add(fsItem);
                        }
                    }
                }
                else
                {
                    aggrData.FeedList.Add(feedItem);
                    // A copy of the passed collection is stored, so later additions for this id
                    // stay with this item.
                    aggrData.FileSelectors = new Collection<FileselectorItem>(fileSelectors.ToList());
                    aggrDataDict.Add(id, aggrData);
                }

                // Runs for new and existing ids alike, so the last node seen for an id replaces
                // any earlier one.
                aggrDataDict[id].ItemNode = itemNode;
            }
        }
    }
}
