/*
 * Declares an action that looks up an item, yielding an XmlNode or null.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.TooltipTemplate;
internal sealed record GetItem(string ItemTypeName, string RequiredItemName, string Id) : IAction<XmlNode?>;
