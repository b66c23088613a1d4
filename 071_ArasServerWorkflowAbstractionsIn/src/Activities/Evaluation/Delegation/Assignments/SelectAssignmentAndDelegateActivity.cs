/*
 * Mediator request with no declared result that bundles a process, an activity, the current
 * assignment, the assignee and delegate ids, and a flag for adding a new assignment. Each value is
 * set once by the primary constructor and exposed read-only.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;

public sealed class SelectAssignmentAndDelegateActivity(
    WorkflowProcess workflowProcess,
    WorkflowProcessActivity activity,
    Aras.Workflow.ActivityAssignment currentAssignment,
    string assigneeId,
    string delegateTo,
    bool doAddNewAssignment)
    : IAction
{
    public WorkflowProcess WorkflowProcess { get; } = workflowProcess;

    public WorkflowProcessActivity Activity { get; } = activity;

    public Aras.Workflow.ActivityAssignment CurrentAssignment { get; } = currentAssignment;

    public string AssigneeId { get; } = assigneeId;

    public string DelegateTo { get; } = delegateTo;

    public bool DoAddNewAssignment { get; } = doAddNewAssignment;
}
