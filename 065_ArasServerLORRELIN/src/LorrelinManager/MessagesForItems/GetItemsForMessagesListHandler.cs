/*
 * Turns item XML elements into ItemForMessages entries for message lookup. An item is kept only
 * when its aggregation_data attribute deserializes to AggregationData with at least one feed. Its
 * type name comes from the cached item type when an itemtype property is present. Its config_id
 * and generation are fetched through GetFullItemData when either is missing.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Security;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed class GetItemsForMessagesListHandler : IActionHandler<GetItemsForMessagesList, List<ItemForMessages>>
{
    private readonly ICacheItemType _cacheItemType;
    private readonly IActionProcessor _actionProcessor;


    public GetItemsForMessagesListHandler(ICacheItemType cacheItemType, IActionProcessor actionProcessor)
    {
        _cacheItemType = cacheItemType;
        _actionProcessor = actionProcessor;
    }

    public List<ItemForMessages> Invoke(GetItemsForMessagesList action)
    {
        XmlNodeList items = action.Items;
        var itemsForMessages = new List<ItemForMessages>();

        // Each item is handled in its own try block, so any exception from deserialization, the
        // type cache or the full-data fetch drops only that item and the loop goes on.
        foreach (XmlElement item in items)
        {
            try
            {
                string aggregationDataString = item.GetAttribute("aggregation_data");

                if (string.IsNullOrEmpty(aggregationDataString))
                {
                    continue;
                }

                var aggregationData = _actionProcessor.Process<object>(new DeserializeDataStringToObject(aggregationDataString, typeof(AggregationData))) as AggregationData;

                // Nothing to notify about
                if (aggregationData.FeedList.Count == 0)
                {
                    continue;
                }

                string typeName;
                string itemTypeId = XmlItem.GetItemProperty(item, "itemtype");
                if (!string.IsNullOrEmpty(itemTypeId))
                {
                    // The itemtype property holds an id, which is resolved to a name through the
                    // item type cache; without it the element's type attribute is used.
                    typeName = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId).Name;
                }
                else
                {
                    typeName = item.GetAttribute("type");
                }

                string id = XmlItem.GetItemProperty(item, "id");
                string configId = XmlItem.GetItemProperty(item, "config_id");
                string generation = XmlItem.GetItemProperty(item, "generation");
                // Example: an item carrying config_id but an empty generation triggers one
                // GetFullItemData call, and both values are then read from its result, replacing
                // the config_id read here.
                if (string.IsNullOrEmpty(configId) || string.IsNullOrEmpty(generation))
                {
                    var itemFullData = _actionProcessor.Process<System.Xml.XmlElement>(new GetFullItemData(typeName, id));
                    configId = XmlItem.GetItemProperty(itemFullData, "config_id");
                    generation = XmlItem.GetItemProperty(itemFullData, "generation");
                }

                var itemForNotification = new ItemForMessages(typeName, configId, generation, aggregationData);

                itemsForMessages.Add(itemForNotification);
            }
            catch (System.Exception)
            {
                continue;
            }
        }

        return itemsForMessages;
    }
}
