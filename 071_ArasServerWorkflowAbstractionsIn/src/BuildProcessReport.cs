/*
 * Action record carrying input and output XmlDocuments, tagged "BuildProcessReport" as both item
 * and SOAP action.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("BuildProcessReport"), SoapAction("BuildProcessReport")]
public sealed record BuildProcessReport(XmlDocument InDom, XmlDocument OutDom) : IAction;
