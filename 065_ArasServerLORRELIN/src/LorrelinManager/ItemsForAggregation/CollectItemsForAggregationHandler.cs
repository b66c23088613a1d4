using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Feeds.BoardFeed;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsForAggregation;

/// <summary>
/// Runs the feeds of the items' discussions, then those of the items they deliver, level by level
/// down to the item selection depth, and returns every delivered item once in a SOAP envelope with
/// its aggregation data. A feed's fault other than "no items found" is returned as it is.
/// </summary>
internal sealed class CollectItemsForAggregationHandler : IActionHandler<CollectItemsForAggregation, XmlDocument>
{
    private const string ResultItemsXpath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item";

    private readonly IGetItem _getItem;
    private readonly IApplyItem _applyItem;
    private readonly IActionProcessor _actionProcessor;

    public CollectItemsForAggregationHandler(IGetItem getItem, IApplyItem applyItem, IActionProcessor actionProcessor)
    {
        _getItem = getItem;
        _applyItem = applyItem;
        _actionProcessor = actionProcessor;
    }

    public XmlDocument Invoke(CollectItemsForAggregation action)
    {
        var aggrDataDict = new Dictionary<string, AggregationData>();
        var processedItems = new Dictionary<string, XmlNode>();
        var feedTemplateCache = new FeedTemplateCache();

        var fault = Collect(action.Items, action.ItemSelectionDepth, action.FileSelectionDepth, true, aggrDataDict, processedItems, feedTemplateCache);
        if (fault != null)
        {
            return fault;
        }

        var resultDom = BaseXml.CreateNewXMLDocument();
        var resultNode = resultDom.MakeBordersImplementation();
        foreach (var aggrData in aggrDataDict.Values)
        {
            var itemElement = (XmlElement)resultDom.ImportNode(aggrData.ItemNode, true);
            itemElement.SetAttribute("aggregation_data", Serialize(aggrData));
            resultNode.AppendChild(itemElement);
        }

        return resultDom;
    }

    /// <summary>
    /// Runs the feeds of one level's items and goes on with the items they deliver; returns the
    /// first fault, or null.
    /// </summary>
    private XmlDocument Collect(XmlNodeList items, int? itemDepth, int? fileDepth, bool isFirstLevel,
        Dictionary<string, AggregationData> aggrDataDict, Dictionary<string, XmlNode> processedItems, FeedTemplateCache feedTemplateCache)
    {
        // Only the requested items read the depths their discussions set when the request gives
        // none; delivered items go on with what is left of their group's depths.
        var groups = _actionProcessor.Process(new GetItemsGroups(_getItem, items,
            isFirstLevel && !itemDepth.HasValue, isFirstLevel && !fileDepth.HasValue, feedTemplateCache));

        foreach (var group in groups)
        {
            _actionProcessor.Process(new CleanItemsList(group.itemsList, processedItems));
            if (group.itemsList.Count == 0 || group.groupFeeds == null)
            {
                continue;
            }

            foreach (var item in group.itemsList.Values)
            {
                processedItems[XmlItem.GetItemProperty(item, "id")] = item;
            }

            var groupItemDepth = itemDepth ?? group.ItemSelDepth;
            var groupFileDepth = fileDepth ?? group.FileSelDepth;
            var deliveredItems = new List<XmlNode>();
            foreach (XmlNode feed in group.groupFeeds)
            {
                var isDiscussionFeed = string.Equals(XmlItem.GetItemProperty(feed, "feed_type"), FeedType.Discussion, StringComparison.OrdinalIgnoreCase);
                var feedResult = _actionProcessor.Process(new Execute(_getItem, _applyItem, feed, group.itemsList, isDiscussionFeed, feedTemplateCache));
                // "No items found" only means that the feed delivers nothing.
                if (Soap.HasNonZeroFault(feedResult))
                {
                    return feedResult;
                }

                // The items themselves ("this") keep their files whatever the file depth.
                var isReferenceThis = string.Equals(XmlItem.GetItemProperty(feed, "reference"), "this", StringComparison.OrdinalIgnoreCase);
                var fileSelectors = _actionProcessor.Process(new GetFileSelectors(groupFileDepth, isReferenceThis, feed));
                var referencedItems = feedResult.SelectNodes(ResultItemsXpath);
                _actionProcessor.Process(new AddDataToAggregationDataDictionary(aggrDataDict, referencedItems, feed, fileSelectors));
                if (!isReferenceThis)
                {
                    deliveredItems.AddRange(referencedItems.Cast<XmlNode>());
                }
            }

            if (groupItemDepth > 0 && deliveredItems.Count > 0)
            {
                var fault = Collect(ToNodeList(deliveredItems), groupItemDepth - 1, groupFileDepth - 1, false, aggrDataDict, processedItems, feedTemplateCache);
                if (fault != null)
                {
                    return fault;
                }
            }
        }

        return null;
    }

    private static XmlNodeList ToNodeList(IEnumerable<XmlNode> nodes)
    {
        var doc = BaseXml.CreateNewXMLDocument();
        var root = doc.AppendChild(doc.CreateElement("Result"));
        foreach (var node in nodes)
        {
            root.AppendChild(doc.ImportNode(node, true));
        }

        return root.SelectNodes("Item");
    }

    /// <summary>
    /// The JSON form that DeserializeDataStringToObject reads back, with single quotes so that it
    /// sits in an attribute.
    /// </summary>
    private static string Serialize(AggregationData aggrData)
    {
        using var memStream = new MemoryStream();
        new DataContractJsonSerializer(typeof(AggregationData)).WriteObject(memStream, aggrData);
        return Encoding.UTF8.GetString(memStream.ToArray()).Replace("\"", "'");
    }
}
