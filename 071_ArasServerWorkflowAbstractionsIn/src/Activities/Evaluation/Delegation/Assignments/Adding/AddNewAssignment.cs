using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding;

/// <summary>
/// Adds a new assignment to an activity.
/// </summary>
public sealed class AddNewAssignment(
    WorkflowProcessActivity activity,
    ActivityAssignment assignment,
    string? assigneeId,
    string? delegateTo) : IAction<ActivityAssignment>
{
    /// <summary>
    /// The activity for assign doing.
    /// </summary>
    public WorkflowProcessActivity Activity { get; } = activity;

    /// <summary>
    /// The assignment.
    /// </summary>
    public ActivityAssignment Assignment { get; } = assignment;

    /// <summary>
    /// Identifier of the assigning user.
    /// </summary>
    public string? AssigneeId { get; } = assigneeId;

    /// <summary>
    /// Identifier of the user own behalf of whom the assignment was made.
    /// </summary>
    public string? DelegateTo { get; } = delegateTo;
}
