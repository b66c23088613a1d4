/*
 * Immutable mediator message that wraps an XmlNodeList and is typed to produce a dictionary from
 * string keys to ArrayLists, the same type GetItemsByTypeAndIds takes as input.
 */
using Aras.Mediator;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed record SortItemsByItemType(XmlNodeList Nodes) : IAction<Dictionary<string, ArrayList>>;
