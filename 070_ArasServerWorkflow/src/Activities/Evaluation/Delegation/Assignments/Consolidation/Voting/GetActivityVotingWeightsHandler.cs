/*
 * Streams the voting weights recorded for one activity and path as integers. They are read row by
 * row from a data set that the action processor returns.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;
using Microsoft.VisualBasic.CompilerServices;
using DataSetActivityVotingWeightModel = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess.GetActivityVotingWeightsDataSet;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting
{
  /// <summary>
  /// Represents a handler for getting activity votings.
  /// </summary>
  internal sealed class GetActivityVotingWeightsHandler : IActionHandler<GetActivityVotingWeights, IEnumerable<int>>
  {
    #region private protected members

    /// <summary>
    /// Represents the action processor used by the <typeparamref name="GetActivityVotingWeightsHandler"/> class to process actions.
    /// </summary>
    private readonly IActionProcessor _actionProcessor;

    #endregion


    #region Constructors

    public GetActivityVotingWeightsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    #endregion Constructors

    #region public methods

    /// <summary>
    /// This is an iterator, so the data set is fetched only when enumeration starts, and each new
    /// enumeration runs the lookup again.
    /// </summary>
    public IEnumerable<int> Invoke(GetActivityVotingWeights action)
    {
      var votingDS = _actionProcessor.Process(new DataSetActivityVotingWeightModel(action.ActivityId, action.PathToComplete));

      // An empty data set yields an empty sequence.
      while (!votingDS.Eof)
      {
        // Column 1 of each row holds the weight and is converted with Visual Basic rules. A value
        // that cannot be converted throws during enumeration, not at the call.
        yield return Conversions.ToInteger(votingDS[1]);
        votingDS.MoveNext();
      }
    }

    #endregion public methods
  }
}
