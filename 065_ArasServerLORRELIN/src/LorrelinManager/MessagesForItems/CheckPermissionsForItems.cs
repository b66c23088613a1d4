/*
 * Immutable mediator message that carries a list of item nodes and is typed by IAction to produce
 * an XmlNodeList.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.MessagesForItems;

internal sealed record CheckPermissionsForItems(XmlNodeList ItemsNodeList) : IAction<XmlNodeList>;
