/*
 * Splits a list of XML items into AggregationItemsGroup entries, each with the feeds that apply to
 * its items. First it asks, in one call, for feeds attached to the items' config ids, and each
 * result item becomes an individual group holding just that item. Items left over are grouped by
 * item type id and classification. Those groups take feed templates from the shared feed template
 * cache, or on a miss fetch them and add them to the cache. Item and file selection depths are
 * copied onto a group only when the action asks for them.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions;
using Aras.Server.Lorrelin.Abstractions.Internal;
using Aras.Server.Lorrelin.Feeds.FeedTypeHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed class GetItemsGroupsHandler : IActionHandler<GetItemsGroups, List<AggregationItemsGroup>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetItemsGroupsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public List<AggregationItemsGroup> Invoke(GetItemsGroups action)
        {
            var innovator = action.GetItem;
            var items = action.Items;
            var isItemDepthRequired = action.IsItemDepthRequired;
            var isFileDepthRequired = action.IsFileDepthRequired;
            var feedTemplateCache = action.FeedTemplateCache;
            var singleItems = new List<SingleItem>();
            // Each input node is wrapped with the ids later used to match feed results and to
            // group items.
            foreach (XmlNode item in items)
            {
                var itemTypeId = XmlItem.GetItemProperty(item, "itemtype");
                var configId = XmlItem.GetItemProperty(item, "config_id");
                // The null-forgiving operator means a node without a type attribute throws
                // NullReferenceException here.
                var itemTypeName = item.Attributes["type"]!.Value;
                singleItems.Add(new SingleItem
                {
                    ConfigId = configId,
                    Item = item,
                    ItemTypeId = itemTypeId,
                    ItemTypeName = itemTypeName
                });
            }

            var aggregationItems = new List<AggregationItemsGroup>();
            // Config ids are quoted and comma-joined, so ids A and B are sent as 'A','B'.
            var doc = _actionProcessor.Process(new GetFeedsFromItems(innovator, string.Join(",", singleItems.Select(x => "'" + x.ConfigId + "'")), isItemDepthRequired, isFileDepthRequired));

            // When the response holds any SOAP fault, no individual groups are made and every item
            // falls through to the grouped phase below.
            if (!Soap.HasAnyFault(doc))
            {
                // The path accepts Envelope and Body in the SOAP envelope namespace or in no
                // namespace.
                foreach (
                    XmlNode node in doc.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item"))    
                {
                    var feedNodes = node.SelectNodes("Relationships/Item[@type='Feed']");
                    var configId = XmlItem.GetItemProperty(node, "item_config_id");
                    // First throws InvalidOperationException when no remaining item has the config
                    // id of this result.
                    var singleItem = singleItems.First(x => x.ConfigId == configId);
                    var aggregationItem = new AggregationItemsGroup
                    {
                        groupFeeds = feedNodes,
                        IsIndividual = true,
                        itemsList = { { configId, singleItem.Item } },
                        ItemTypeId = singleItem.ItemTypeId
                    };
                    SetDepthIfRequired(aggregationItem, node, isItemDepthRequired, isFileDepthRequired);

                    aggregationItems.Add(aggregationItem);
                    // Removing the item keeps it out of the grouped phase that follows.
                    singleItems.Remove(singleItem);
                }
            }

            // Items with no individual feeds are merged by item type id and classification.
            foreach (var singleItem in singleItems)
            {
                var item = singleItem.Item;

                var classification = XmlItem.GetItemProperty(item, "classification");
                // The generation is parsed with the invariant culture and is used below to keep
                // only the newest item per config id; non-numeric text throws FormatException.
                var generation = Convert.ToInt32(XmlItem.GetItemProperty(item, "generation"), System.Globalization.CultureInfo.InvariantCulture);
                // This takes the first group with matching type and classification, which may be
                // an individual one.
                var aggregationItem = aggregationItems.FirstOrDefault(x =>
                    x.ItemTypeId == singleItem.ItemTypeId && x.Classification == classification);
                // Individual groups are never merged into; a new shared group is started instead.
                if (aggregationItem == null || aggregationItem.IsIndividual)
                {
                    aggregationItem = new AggregationItemsGroup
                    {
                        ItemTypeId = singleItem.ItemTypeId,
                        itemsList = { { singleItem.ConfigId, item } },
                        IsIndividual = false,
                        Classification = classification
                    };

                    // A null answer is treated like true, so feeds are still looked up when the
                    // cache cannot tell.
                    var hasDiscussionTemplates = feedTemplateCache.DoesItemTypeHaveDiscussionTemplate(singleItem.ItemTypeName, singleItem.ItemTypeId);
                    XmlNodeList feedNodes = null;
                    if (!hasDiscussionTemplates.HasValue || hasDiscussionTemplates.Value)
                    {
                        // A null result means a cache miss; an empty list means templates were
                        // cached but none exist.
                        feedNodes = feedTemplateCache.GetFeeds(classification, singleItem.ItemTypeId);
                        if (feedNodes == null)
                        {
                            // The earlier response in doc is no longer needed and is replaced
                            // here.
                            doc = _actionProcessor.Process(new GetFeedTemplatesFromItems(innovator, singleItem.ItemTypeId, classification, isItemDepthRequired, isFileDepthRequired));
                            var node = doc.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
                            if (node != null)
                            {
                                // Because the path starts with //, it matches FeedTemplate items
                                // anywhere in the response document, not only under node.
                                feedNodes = node.SelectNodes("//Item/Relationships/Item[@type='FeedTemplate']");
                                // Found templates are cached even when the list is empty, so later
                                // items with the same classification and type skip the server
                                // call.
                                feedTemplateCache.AddFeeds(feedNodes, classification, singleItem.ItemTypeId);
                                SetDepthIfRequired(aggregationItem, node, isItemDepthRequired, isFileDepthRequired);
                            }
                        }
                        else if (feedNodes.Count > 0)
                        {
                            // A cache hit reads the depths from the discussion template that holds
                            // the cached feed templates.
                            SetDepthIfRequired(aggregationItem, feedNodes[0].ParentNode.ParentNode, isItemDepthRequired, isFileDepthRequired);
                        }
                    }

                    // groupFeeds stays null when the type has no discussion template or the server
                    // returned no result item.
                    aggregationItem.groupFeeds = feedNodes;
                    aggregationItems.Add(aggregationItem);
                }
                else if (!aggregationItem.itemsList.ContainsKey(singleItem.ConfigId))
                {
                    // A new config id joins the existing shared group.
                    aggregationItem.itemsList.Add(singleItem.ConfigId, item);
                }
                else if (generation > Convert.ToInt32(XmlItem.GetItemProperty(aggregationItem.itemsList[singleItem.ConfigId], "generation"), System.Globalization.CultureInfo.InvariantCulture))
                {
                    // For a repeated config id, the higher generation wins; with generation 2
                    // stored and 3 arriving the item is replaced, while an equal 3 keeps the
                    // stored one.
                    aggregationItem.itemsList[singleItem.ConfigId] = item;
                }
            }

            return aggregationItems;
        }

        /// <summary>
        /// Reads the depths from a feed result item or a discussion template node, and leaves a
        /// depth untouched when its flag is false.
        /// </summary>
        private static void SetDepthIfRequired(AggregationItemsGroup aggregationItemsGroup, XmlNode discussion, bool isItemDepthRequired, bool isFileDepthRequired)
        {
            if (isItemDepthRequired)
            {
                string itemDepth = XmlItem.GetItemProperty(discussion, "item_selection_depth");
                aggregationItemsGroup.ItemSelDepth = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(itemDepth);
            }

            if (isFileDepthRequired)
            {
                string fileDepth = XmlItem.GetItemProperty(discussion, "file_selection_depth");
                aggregationItemsGroup.FileSelDepth = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(fileDepth);
            }
        }
    }
}
