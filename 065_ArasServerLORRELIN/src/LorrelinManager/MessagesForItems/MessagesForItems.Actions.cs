/*
 * Immutable action records, each holding its arguments as positional fields. Four declare result
 * types through IAction<T> (a string array, XmlNodeList, string and XmlDocument); ValidateFilter
 * declares none.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed record GetHistoryEventsForFeed(FeedListItem Feed) : IAction<string[]>;
internal sealed record GetMessagesForVersion(ItemForMessages Item, XmlElement Filter, string OrderBy) : IAction<XmlNodeList>;
internal sealed record GetWhereAttribute(ItemForMessages Item) : IAction<string>;
internal sealed record RemoveErasedSecureMessagesAndDuplicates(IEnumerable<XmlNode> SecureMessages, bool RemoveErased) : IAction<XmlDocument>;
internal sealed record ValidateFilter(XmlElement FilterItem) : IAction;
