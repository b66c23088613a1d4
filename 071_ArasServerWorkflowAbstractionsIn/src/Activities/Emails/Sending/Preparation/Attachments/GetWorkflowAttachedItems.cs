using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments;

/// <summary>The items a workflow process is attached to; null when there are none.</summary>
public sealed record GetWorkflowAttachedItems(string WorkflowProcessId) : IAction<IEnumerable<WorkflowAttachedItem>>;
