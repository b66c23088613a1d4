using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Abstractions.Internal;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

/// <summary>
/// Represents an action for collecting the messages of the given items.
/// </summary>
/// <param name="Items">The list of items for processing.</param>
/// <param name="Filter">The query filter for event matching.</param>
/// <param name="OrderBy">The expression used to order the messages.</param>
/// <param name="AllGenerations">Flag to include messages from all generations of each item.</param>
internal sealed record CollectMessagesForItems(
    XmlNodeList Items,
    XmlElement? Filter,
    string OrderBy,
    bool AllGenerations) : IAction<XmlDocument>;

/// <summary>
/// Represents an action to retrieve full data for an item based on its type and ID.
/// </summary>
/// <param name="Type">The type of the item for which data is required.</param>
/// <param name="Id">The unique identifier of the item.</param>
internal sealed record GetFullItemData(string Type, string? Id) : IAction<XmlElement>;

/// <summary>
/// Represents an action to collect and process items for messages.
/// </summary>
/// <param name="Items">The XML nodes representing the items to be processed.</param>
internal sealed record GetItemsForMessagesList(XmlNodeList Items)
    : IAction<List<ItemForMessages>>;

/// <summary>
/// Represents an action to add a child XML element with a specified name and value to a target XML element.
/// </summary>
/// <param name="Target">The XML element to which the new child element will be added.</param>
/// <param name="NodeName">The name of the new child XML element to be created.</param>
/// <param name="NodeValue">The value of the new child XML element.</param>
internal sealed record AddChildElement(
    XmlElement Target,
    string NodeName,
    string? NodeValue) : IAction<XmlElement>;

/// <summary>
/// Represents an action to retrieve messages from all generations of a specific item.
/// </summary>
/// <param name="Item">The item for which messages are to be retrieved.</param>
/// <param name="Filter">The filter element that defines which messages should be included in the result.</param>
/// <param name="OrderBy">The expression used to specify the order in which the messages should be sorted.</param>
internal sealed record GetMessagesForAllGenerations(
    ItemForMessages Item,
    XmlElement Filter,
    string OrderBy) : IAction<XmlNodeList>;
