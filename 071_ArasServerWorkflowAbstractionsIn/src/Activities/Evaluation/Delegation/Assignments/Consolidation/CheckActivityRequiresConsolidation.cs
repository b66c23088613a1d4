/*
 * Mediator request carrying one activity id, declared to yield a bool answer.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;

public sealed class CheckActivityRequiresConsolidation(
    string activityId)
    : IAction<bool>
{
    public string ActivityId { get; } = activityId;
}
