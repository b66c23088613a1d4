using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>
  /// True when the vote is settled here: the activity still waits for votes, or a path reached
  /// the full tally and the activity completed along it. False once every assignment has voted
  /// with no path reaching the tally.
  /// </summary>
  internal sealed class TryCheckAssignmentsAndCompleteHandler(IActionProcessor actionProcessor) : IActionHandler<TryCheckAssignmentsAndComplete, bool>
  {
    public bool Invoke(TryCheckAssignmentsAndComplete action)
    {
      var assignments = actionProcessor.Process(new GetNotDisabledActivityAssignments(action.Activity.Id));
      var (waitForVotes, allVoted) = actionProcessor.Process(new CheckAssignmentsForCompletion(action.Activity, assignments));
      if (waitForVotes)
      {
        return true;
      }

      if (actionProcessor.Process(new TryCalculateVotedPathsAndComplete(action.Activity, assignments, action.ActivityAssignment, action.WorkflowValidator, action.OutgoingPaths)))
      {
        return true;
      }

      return !allVoted;
    }
  }
}
