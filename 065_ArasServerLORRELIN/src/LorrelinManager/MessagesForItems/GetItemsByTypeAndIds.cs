/*
 * Immutable mediator message that carries a dictionary from string keys to ArrayLists and is typed
 * by IAction to produce an XmlDocument.
 */
using Aras.Mediator;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed record GetItemsByTypeAndIds(Dictionary<string, ArrayList> Items) : IAction<XmlDocument>;
