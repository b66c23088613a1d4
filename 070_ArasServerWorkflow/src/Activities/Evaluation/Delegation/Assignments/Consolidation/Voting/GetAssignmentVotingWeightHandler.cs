/*
 * Returns the voting weight of one activity assignment, or null when its data set has no row. This
 * lets callers tell a missing assignment apart from a weight of zero.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;
using Microsoft.VisualBasic.CompilerServices;
using DataSetVotingWeightModel = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess.GetAssignmentVotingWeightDataSet;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting
{
  /// <summary>
  /// Represents a handler for getting assignment voting weight.
  /// </summary>
  internal sealed class GetAssignmentVotingWeightHandler : IActionHandler<GetAssignmentVotingWeight, int?>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="GetAssignmentVotingWeightHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public GetAssignmentVotingWeightHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    public int? Invoke(GetAssignmentVotingWeight action)
    {
      var votingWeightDataSet = _actionProcessor.Process(new DataSetVotingWeightModel(action.AssignmentId));
      if (votingWeightDataSet.Eof)
      {
        // Null signals "no such assignment". GetTotalVotingWeightHandler treats it as 0, while
        // TryConsolidateNotClosedAssignmentHandler skips its update.
        return null;
      }

      // Only the first row is read. Column 1 holds the weight and is converted with Visual Basic
      // rules.
      return Conversions.ToInteger(votingWeightDataSet[1]);
    }

    #endregion public methods
  }
}
