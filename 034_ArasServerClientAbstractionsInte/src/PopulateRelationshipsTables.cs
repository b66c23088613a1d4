/*
 * Action record tied to the PopulateRelationshipsTables SOAP action name, holding both an input
 * and an output XmlDocument.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("PopulateRelationshipsTables")]
internal sealed record PopulateRelationshipsTables (
  XmlDocument InDom,
  XmlDocument OutDom)
  : IAction;
