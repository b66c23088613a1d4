/*
 * Declares an IAction record, tagged with the SoapAction name StartDefaultWorkflow, that carries
 * two XmlDocuments: InDom and OutDom.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[SoapAction("StartDefaultWorkflow")]
public sealed record StartDefaultWorkflow(XmlDocument InDom, XmlDocument OutDom) : IAction;
