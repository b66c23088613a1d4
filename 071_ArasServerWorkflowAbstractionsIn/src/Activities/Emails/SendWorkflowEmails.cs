using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails;

/// <summary>Sends the e-mails of an activity event of a workflow process.</summary>
public sealed record SendWorkflowEmails(WorkflowProcess WorkflowProcess, IWorkflowEventArgsImplementation EventArgs) : IAction;
