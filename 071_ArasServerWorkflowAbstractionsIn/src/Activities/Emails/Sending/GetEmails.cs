using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>The e-mails an activity sends on an event; null when it has none.</summary>
public sealed record GetEmails(string ActivityId, WorkflowEvent EventType) : IAction<IEnumerable<WorkflowEmailInfo>>;
