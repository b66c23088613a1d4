/*
 * An IAction request that yields the ActivityAssignment matching an assignment id within the given
 * activity. It is a class, not a record, so equality is by reference.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed class GetActivityAssignmentInfo(
    WorkflowProcessActivity currentActivity,
    string assignmentId
) : IAction<ActivityAssignment>
{
    public WorkflowProcessActivity CurrentActivity { get; } = currentActivity;
    public string AssignmentId { get; } = assignmentId;
}
