/*
 * Completes an activity when the closed assignments' votes give some path name a tally of at least
 * 100. It returns whether the activity was completed.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
using Aras.Server.Workflow.Assignments;
using Aras.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Evaluation.Assignments
{
  internal sealed class TryCalculateVotedPathsAndCompleteHandler : IActionHandler<TryCalculateVotedPathsAndComplete, bool>
  {
    private readonly IActionProcessor _actionProcessor;

    public TryCalculateVotedPathsAndCompleteHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public bool Invoke(TryCalculateVotedPathsAndComplete action)
    {
      var paths = new List<WorkflowProcessPath>();
      // Only closed assignments are tallied, so open ones cast no vote.
      var activityAssignments = action.ActivityAssignments.Where(p => p.ClosedOn != null);
      // Each name whose tally reaches 100 selects every outgoing path with exactly that name,
      // matched ordinally. For example, tallies of Approve 100 and Reject 0 select only the
      // Approve paths. If several names reach 100, all their paths are passed on.
      foreach (var name in _actionProcessor.Process<Dictionary<string, short>>(new Server.Workflow.Abstractions.Internal.Assignments.CalculateVoteTally(activityAssignments))
        .Where(p => p.Value >= 100).Select(p => p.Key))
      {
        foreach (var path in action.OutgoingPaths)
        {
          if (string.Equals(path.Name, name, StringComparison.Ordinal))
            paths.Add(path);
        }
      }
      // When no path name reaches 100, nothing is completed and false is returned.
      if (paths.Count > 0)
      {
        _actionProcessor.Process(new Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.CompleteActivity(action.Activity, action.ActivityAssignment, paths, action.WorkflowValidator));
        return true;
      }
      return false;
    }
  }
}
