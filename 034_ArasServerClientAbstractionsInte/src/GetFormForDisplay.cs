/*
 * Mediator action with no result, tagged with the SoapAction name GetFormForDisplay, carrying
 * input and output XML documents.
 */
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GetFormForDisplay")]
internal sealed record GetFormForDisplay(XmlDocument InDom, XmlDocument OutDom) : Mediator.IAction;
