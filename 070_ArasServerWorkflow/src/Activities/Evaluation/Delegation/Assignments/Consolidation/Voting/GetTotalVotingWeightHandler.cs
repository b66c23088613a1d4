/*
 * Adds one assignment's voting weight to every weight the activity has recorded for a path. It
 * combines two other voting queries through the action processor.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting
{
  /// <summary>
  /// Represents a handler for getting activity votings.
  /// </summary>
  internal sealed class GetTotalVotingWeightHandler : IActionHandler<GetTotalVotingWeight, int>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="GetTotalVotingWeightHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public GetTotalVotingWeightHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public int Invoke(GetTotalVotingWeight action)
    {
      // A missing assignment counts as 0 instead of stopping the sum.
      var totalVotingWeight = _actionProcessor.Process(new GetAssignmentVotingWeight(action.ActivityAssignmentId)) ?? 0;

      // Example: an assignment weight of 20 plus recorded weights 30 and 25 gives 75. With no
      // recorded weights, the total is just the assignment's weight.
      foreach (var votingWeight in _actionProcessor.Process(new GetActivityVotingWeights(action.ActivityId, action.PathToComplete)))
      {
        totalVotingWeight += votingWeight;
      }

      return totalVotingWeight;
    }

    #endregion public methods
  }
}
