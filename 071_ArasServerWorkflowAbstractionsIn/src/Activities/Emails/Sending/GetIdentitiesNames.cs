using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>The names of the identities an e-mail of an event goes to.</summary>
public sealed record GetIdentitiesNames(IWorkflowEventArgsImplementation EventArgs, WorkflowEmailInfo Email) : IAction<IEnumerable<string>>;
