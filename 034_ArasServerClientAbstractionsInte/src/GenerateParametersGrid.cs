/*
 * Action record bound to the GenerateParametersGrid SOAP action name, carrying an input
 * XmlDocument and an output XmlDocument.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GenerateParametersGrid")]
internal sealed record GenerateParametersGrid (
  XmlDocument InDom,
  XmlDocument OutDom)
  : IAction {
}
