/*
 * Action message with no result, carrying a document, an attribute map, a required flag and a
 * destination element.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

internal sealed record CreateAndAppendNode(XmlDocument InDom, Dictionary<string, string> Attributes, bool IsRequired, XmlElement DestNode) : IAction;
