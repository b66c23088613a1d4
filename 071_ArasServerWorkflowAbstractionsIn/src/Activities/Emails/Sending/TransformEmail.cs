using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>Fills an e-mail's texts, sender and query string in from the e-mail item.</summary>
public sealed record TransformEmail(WorkflowEmailInfo EmailInfo, XmlElement EmailItem, XmlDocument EmailDom, XmlDocument OutDom) : IAction<WorkflowEmailInfo>;
