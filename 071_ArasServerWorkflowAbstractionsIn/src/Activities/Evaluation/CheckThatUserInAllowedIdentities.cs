/*
 * An IAction request with no typed result that bundles an activity with a process id and an
 * assignee id.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record CheckThatUserInAllowedIdentities(
    WorkflowProcessActivity Activity,
    string ProcessId,
    string AssigneeId
) : IAction;
