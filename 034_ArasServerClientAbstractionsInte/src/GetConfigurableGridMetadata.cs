/*
 * Mediator action with no result, tagged with the SoapAction name GetConfigurableGridMetadata,
 * carrying input and output XML documents.
 */
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GetConfigurableGridMetadata")]
internal sealed record GetConfigurableGridMetadata(XmlDocument InDom, XmlDocument OutDom) : Mediator.IAction;
