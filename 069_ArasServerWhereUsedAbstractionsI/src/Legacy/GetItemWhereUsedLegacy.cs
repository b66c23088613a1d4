/*
 * Mediator request with no result, carrying input and output XML documents.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Legacy;

public sealed record GetItemWhereUsedLegacy( XmlDocument InDom, XmlDocument OutDom ) : IAction;
