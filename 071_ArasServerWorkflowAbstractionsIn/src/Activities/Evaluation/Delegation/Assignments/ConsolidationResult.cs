/*
 * Immutable result of a consolidation step; two private flags are exposed only through the derived
 * properties below.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;

public readonly struct ConsolidationResult(
    bool succeed,
    string? pathToComplete,
    bool doCompleteAssignment,
    bool isVotingWeightsRecalculated)
{
    private readonly bool _doCompleteAssignment = doCompleteAssignment;

    private readonly bool _isVotingWeightsRecalculated = isVotingWeightsRecalculated;

    public bool Succeed { get; } = succeed;

    public string? PathToComplete { get; } = pathToComplete;

    /// <summary>
    /// True only when both flags are false, which includes default(ConsolidationResult).
    /// </summary>
    public bool NoConsolidationOnClosedAssigment =>
        !_doCompleteAssignment && !_isVotingWeightsRecalculated;

    /// <summary>
    /// At most one of these two properties is true; a true recalculation flag makes both false.
    /// </summary>
    public bool PathComplitionRequired => _doCompleteAssignment && !_isVotingWeightsRecalculated;
}
