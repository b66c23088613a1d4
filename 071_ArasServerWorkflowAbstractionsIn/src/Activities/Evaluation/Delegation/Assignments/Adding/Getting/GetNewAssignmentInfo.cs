using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding.Getting;

/// <summary>
/// New assignment info.
/// </summary>
public sealed class GetNewAssignmentInfo(string? assignmentId) : IAction<(object? CurrentActivityGroup, bool IsMemberAssignment)>
{
    /// <summary>
    /// Id of assignment.
    /// </summary>
    public string? AssignmentId { get; } = assignmentId;
}
