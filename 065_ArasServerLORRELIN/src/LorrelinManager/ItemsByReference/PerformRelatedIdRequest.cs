/*
 * Request that pairs two XML documents with an XPath and an item string; its handler returns an
 * XmlNodeList.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

internal sealed record PerformRelatedIdRequest(
    XmlDocument Request,
    XmlDocument TempDom,
    string XPath,
    string ItemForReq) : IAction<XmlNodeList>;
