/*
 * Action record for the GetItemTypeForClient SOAP action name, carrying input and output
 * XmlDocument instances.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GetItemTypeForClient")]
internal sealed record GetItemTypeForClient(XmlDocument InDom, XmlDocument OutDom) : IAction {
}
