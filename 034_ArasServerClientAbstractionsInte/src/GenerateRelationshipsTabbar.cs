/*
 * Action record bound to the GenerateRelationshipsTabbar SOAP action name, pairing an input
 * XmlDocument with an output XmlDocument.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GenerateRelationshipsTabbar")]
internal sealed record GenerateRelationshipsTabbar (
XmlDocument InDom,
XmlDocument OutDom)
: IAction;
