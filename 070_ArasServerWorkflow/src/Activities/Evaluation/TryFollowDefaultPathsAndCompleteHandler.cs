/*
 * Completes an activity along its default paths when it has any. When none of its outgoing paths
 * is a default path, it returns false and leaves the activity alone.
 */
using System.Linq;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>Completes the activity along its default paths; false when it has none.</summary>
  internal sealed class TryFollowDefaultPathsAndCompleteHandler(IActionProcessor actionProcessor) : IActionHandler<TryFollowDefaultPathsAndComplete, bool>
  {
    public bool Invoke(TryFollowDefaultPathsAndComplete action)
    {
      // Every default path is followed, not just the first; with two default paths both go to
      // CompleteActivity.
      var defaultPaths = action.OutgoingPaths.Where(p => p.IsDefault).ToList();
      if (defaultPaths.Count == 0)
      {
        return false;
      }

      actionProcessor.Process(new CompleteActivity(action.Activity, action.Assignment, defaultPaths, action.WorkflowValidator));
      return true;
    }
  }
}
