/*
 * Consolidates a delegated assignment into the delegate's assignment, which is looked up with the
 * closed flag set. When that assignment is found, the handler sums the voting weights for the
 * activity's path. Unless the sum reaches 100, it writes the sum to the found assignment and
 * closes the original assignment with the same weight, the path and the comments. The result
 * reports success, the path, and two opposite flags saying whether the limit was reached.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation
{
  /// <summary>
  /// Represents a handler for trying consolidate closed assignment.
  /// </summary>
  internal sealed class TryConsolidateClosedAssignmentHandler : IActionHandler<TryConsolidateClosedAssignment, ConsolidationResult>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="TryConsolidateClosedAssignmentHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    /// <summary>
    /// Represents the max voting weight per one activity.
    /// </summary>
    private const int MaxTotalVotingWeight = 100;

    #endregion


    #region Constructors

    public TryConsolidateClosedAssignmentHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public ConsolidationResult Invoke(TryConsolidateClosedAssignment action)
    {
      // The final true asks for the delegate's assignment in its closed form. The not-closed
      // handler passes false to the same lookup.
      var assignmentInfo = _actionProcessor.Process(new GetDelegateActivityAssigment(action.ActivityId, action.AssignmentId, action.DelegateTo, true));

      if (assignmentInfo != null)
      {
        // The total combines the original assignment's weight with the weights already recorded on
        // the activity for this path.
        var totalVotingWeight = _actionProcessor.Process(new GetTotalVotingWeight(action.AssignmentId, action.ActivityId, assignmentInfo.PathToComplete));
        // Example: weights 40 and 60 give 100, which meets the limit, so nothing is written.
        // Weights 40 and 30 give 70, which is below it, so 70 is written.
        var isVotingWeightAboveBottom = totalVotingWeight >= MaxTotalVotingWeight;

        if (!isVotingWeightAboveBottom)
        {
          // The found assignment receives the full sum before the original assignment is closed
          // with that same sum.
          _actionProcessor.Process(new UpdateAssignmentVotingWeight(assignmentInfo.Id, totalVotingWeight));
          _actionProcessor.Process(new UpdateVotingWeightAndCloseAssignment(action.AssignmentId, totalVotingWeight, assignmentInfo.PathToComplete, action.Comments));
        }

        // The third and fourth arguments are always opposites: true/false when the sum reached
        // 100, and false/true when the updates ran.
        return new ConsolidationResult(true, assignmentInfo.PathToComplete, isVotingWeightAboveBottom, !isVotingWeightAboveBottom);
      }

      // No matching assignment means no consolidation, and nothing is written.
      return new ConsolidationResult(false, null, false, false);
    }

    #endregion public methods
  }
}
