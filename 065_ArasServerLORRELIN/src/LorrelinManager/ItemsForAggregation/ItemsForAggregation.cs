using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Aras.Mediator;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsForAggregation;

/// <summary>
/// Collects the items that the given items' discussions gather through their feeds, each with the
/// feeds and file selectors that deliver it.
/// </summary>
/// <param name="Items">The requested items.</param>
/// <param name="FileSelectionDepth">Feed levels whose file selectors count; null takes each discussion's own.</param>
/// <param name="ItemSelectionDepth">Feed levels the delivered items are followed; null takes each discussion's own.</param>
internal sealed record CollectItemsForAggregation(
    XmlNodeList Items,
    int? FileSelectionDepth,
    int? ItemSelectionDepth) : IAction<XmlDocument>;

/// <summary>
/// Records, by item id, that the feed delivers the listed items with those file selectors.
/// </summary>
internal sealed record AddDataToAggregationDataDictionary(
    Dictionary<string, AggregationData> AggrDataDict,
    XmlNodeList List,
    XmlNode FeedNode,
    Collection<FileselectorItem> FileSelectors) : IAction;

/// <summary>
/// Takes out of a group's items, kept by config id, those whose id is among the processed ones.
/// </summary>
internal sealed record CleanItemsList(
    Dictionary<string, XmlNode> ItemsList,
    Dictionary<string, XmlNode> ProcessedItemsIds) : IAction;
