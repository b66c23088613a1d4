using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Adding.Getting.DataAccess;

/// <summary>
/// Inner db query to get info about new assignments.
/// </summary>
public sealed class GetNewAssignmentInfoDataSet(string assignmentId) : IAction<IInnovatorDataSet>
{
    /// <summary>
    /// Id of assignment.
    /// </summary>
    public string AssignmentId { get; } = assignmentId;
}
