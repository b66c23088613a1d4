/*
 * Immutable request record that holds one XML item element and is typed as IAction<XmlNodeList>,
 * so it yields a node list.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetItemsToProcessForGetMessagesForItem(XmlElement Item) : IAction<XmlNodeList>;
