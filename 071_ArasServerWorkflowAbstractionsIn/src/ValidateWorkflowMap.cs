/*
 * Declares an IAction record that carries two XmlDocuments, InDom and OutDom, and is tagged with
 * both ItemAction and SoapAction under the name ValidateWorkflowMap.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("ValidateWorkflowMap"), SoapAction("ValidateWorkflowMap")]
public sealed record ValidateWorkflowMap(XmlDocument InDom, XmlDocument OutDom) : IAction;
