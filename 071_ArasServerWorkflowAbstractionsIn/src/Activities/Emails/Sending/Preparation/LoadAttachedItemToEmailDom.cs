using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation;

/// <summary>Loads the item a workflow process is attached to into EmailDom.</summary>
public sealed record LoadAttachedItemToEmailDom(string WorkflowProcessId, XmlDocument EmailDom) : IAction;
