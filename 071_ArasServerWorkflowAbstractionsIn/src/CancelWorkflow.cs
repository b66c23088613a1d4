/*
 * Action record carrying input and output XmlDocuments, tagged "CancelWorkflow" as both item and
 * SOAP action.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("CancelWorkflow"), SoapAction("CancelWorkflow")]
public sealed record CancelWorkflow(XmlDocument InDom, XmlDocument OutDom) : IAction;
