/*
 * Merges a delegated assignment into the delegate's assignment, which is looked up with the closed
 * flag cleared, by adding the original assignment's voting weight to it. Returns true only when
 * both the target assignment and the original's weight are found and the update has been issued.
 * Otherwise nothing is written.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation
{
  /// <summary>
  /// Represents a handler for trying consolidating not closed assignment.
  /// </summary>
  internal sealed class TryConsolidateNotClosedAssignmentHandler : IActionHandler<TryConsolidateNotClosedAssignment, bool>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="TryConsolidateNotClosedAssignmentHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public TryConsolidateNotClosedAssignmentHandler(
      IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public bool Invoke(TryConsolidateNotClosedAssignment action)
    {
      var assignmentInfo = _actionProcessor.Process(new GetDelegateActivityAssigment(action.ActivityId, action.AssignmentId, action.DelegateTo, false));

      if (assignmentInfo != null)
      {
        var votingWeight = assignmentInfo.VotingWeight;
        // This is the weight of the assignment being delegated. It is null when that assignment's
        // data set has no row, and then no update happens.
        var additVotingWeight = _actionProcessor.Process(new GetAssignmentVotingWeight(action.AssignmentId));

        if (additVotingWeight.HasValue)
        {
          // Example: a target weight of 30 plus a delegated weight of 50 stores 80 on the target.
          // No limit of 100 is checked here, unlike the closed path.
          votingWeight += additVotingWeight.Value;

          _actionProcessor.Process(new UpdateAssignmentVotingWeight(assignmentInfo.Id, votingWeight));

          return true;
        }
      }

      // Returning false lets ConsolidateAssignmentHandler fall back to the closed-assignment
      // attempt.
      return false;
    }

    #endregion public methods
  }
}
