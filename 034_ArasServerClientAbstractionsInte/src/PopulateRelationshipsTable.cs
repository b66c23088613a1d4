/*
 * Mediator action with no result whose input may be any XmlNode, while its output is a whole
 * XmlDocument.
 */
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record PopulateRelationshipsTable(XmlNode InDom, XmlDocument OutDom) : Mediator.IAction;
