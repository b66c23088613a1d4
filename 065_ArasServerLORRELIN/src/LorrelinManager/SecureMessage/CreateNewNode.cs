/*
 * Action message that yields an XmlElement, carrying a document, an element name and an attribute
 * map.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

internal sealed record CreateNewNode(XmlDocument InDom, string Name, Dictionary<string, string> Attributes) : IAction<XmlElement>;
