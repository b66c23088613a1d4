/*
 * Action record carrying input and output XmlDocuments, tagged only as a SOAP action, with no item
 * action.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[SoapAction("ExecuteEscalations")]
public sealed record ExecuteEscalations(XmlDocument InDom, XmlDocument OutDom) : IAction;
