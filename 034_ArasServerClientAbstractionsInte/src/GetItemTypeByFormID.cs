/*
 * Mediator action with no result, tagged with the SoapAction name GetItemTypeByFormID, carrying
 * input and output XML documents.
 */
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

[SoapAction("GetItemTypeByFormID")]
internal sealed record GetItemTypeByFormID(XmlDocument InDom, XmlDocument OutDom) : Mediator.IAction;
