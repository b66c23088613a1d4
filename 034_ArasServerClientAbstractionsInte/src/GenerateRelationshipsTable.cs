/*
 * Action record mapped to the GenerateRelationshipsTable SOAP action name, with separate input and
 * output XmlDocument properties.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GenerateRelationshipsTable")]
internal sealed record GenerateRelationshipsTable (
  XmlDocument InDom,
  XmlDocument OutDom)
  : IAction;
