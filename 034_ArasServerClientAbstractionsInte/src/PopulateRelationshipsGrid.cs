/*
 * Action record tied to the PopulateRelationshipsGrid SOAP action name, holding both an input and
 * an output XmlDocument.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("PopulateRelationshipsGrid")]
internal sealed record PopulateRelationshipsGrid (
XmlDocument InDom,
XmlDocument OutDom)
: IAction;
