/*
 * Mediator action carrying an element name, a one-result source document, and the target result
 * document with its items element.
 */
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record AppendElementToResultDocument(
    string ResultElementName,
    XmlDocument OutDomXmlWithOneResult,
    XmlDocument ResultDocument,
    XmlElement ResultItemsElement) : Mediator.IAction;
