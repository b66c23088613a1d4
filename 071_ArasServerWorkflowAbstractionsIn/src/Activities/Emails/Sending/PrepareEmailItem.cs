using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>Loads the attached item into EmailDom and adds the event, activity and workflow to it.</summary>
public sealed record PrepareEmailItem(XmlDocument EmailDom, WorkflowProcess WorkflowProcess, IWorkflowEventArgsImplementation EventArgs) : IAction<XmlElement>;
