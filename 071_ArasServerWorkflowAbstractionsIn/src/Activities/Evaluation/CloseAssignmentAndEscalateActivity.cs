/*
 * An IAction request with no typed result that holds an activity, its workflow process, one
 * assignment, a path name and comments. Unlike the records beside it, it is a plain class with
 * get-only properties set from the primary constructor, so two instances are equal only when they
 * are the same object.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed class CloseAssignmentAndEscalateActivity(
    WorkflowProcessActivity activity,
    WorkflowProcess workflowProcess,
    ActivityAssignment activityAssignment,
    string pathName,
    string comments
) : IAction
{
    public WorkflowProcessActivity Activity { get; } = activity;
    public WorkflowProcess WorkflowProcess { get; } = workflowProcess;
    public ActivityAssignment ActivityAssignment { get; } = activityAssignment;
    public string PathName { get; } = pathName;
    public string Comments { get; } = comments;
}
