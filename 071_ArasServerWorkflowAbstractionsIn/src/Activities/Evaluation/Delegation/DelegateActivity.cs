/*
 * Mediator request with no declared result that carries the inputs for delegating an activity: the
 * activity and its process, the current assignment, a path name, the assignee and delegate ids,
 * and comments. Compared with SelectAssignmentAndDelegateActivity, it adds a path name and
 * comments and drops the flag for adding an assignment.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;

public sealed class DelegateActivity(
    WorkflowProcessActivity activity,
    WorkflowProcess workflowProcess,
    Aras.Workflow.ActivityAssignment currentAssignment,
    string pathName,
    string assigneeId,
    string delegateTo,
    string comments) : IAction
{
    public WorkflowProcessActivity Activity { get; } = activity;

    public WorkflowProcess WorkflowProcess { get; } = workflowProcess;

    public Aras.Workflow.ActivityAssignment CurrentAssignment { get; } = currentAssignment;

    public string PathName { get; } = pathName;

    public string AssigneeId { get; } = assigneeId;

    public string DelegateTo { get; } = delegateTo;

    public string Comments { get; } = comments;
}
