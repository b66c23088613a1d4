/*
 * Mediator action with no result, tagged with the SoapAction name RebuildView, carrying input and
 * output XML documents.
 */
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("RebuildView")]
internal sealed record RebuildView(XmlDocument InDom, XmlDocument OutDom) : Mediator.IAction;
