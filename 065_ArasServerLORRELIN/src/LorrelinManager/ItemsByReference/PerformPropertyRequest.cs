/*
 * Immutable request that bundles two XML documents with an XPath and item, template and property
 * strings; its handler returns a string.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

/// <summary>
/// Callers that omit ForFeedOnly get true.
/// </summary>
internal sealed record PerformPropertyRequest(
    XmlDocument Request,
    XmlDocument TempDom,
    string XPath,
    string ItemForReq,
    string MainItemTemplate,
    string Prop,
    bool ForFeedOnly = true) : IAction<string>;
