/*
 * Action record carrying input and output XmlDocuments; its item action name starts lowercase,
 * unlike its SOAP action name.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("closeWorkflow"), SoapAction("CloseWorkflow")]
public sealed record CloseWorkflow(XmlDocument InDom, XmlDocument OutDom) : IAction;
