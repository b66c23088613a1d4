/*
 * Completes an automatic activity at once along the paths voted for, and reports whether it did. A
 * manual activity is left untouched.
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
  /// <summary>An automatic activity completes along the paths voted for; true when it did.</summary>
  internal sealed class TryCompleteAsAutoActivityHandler(IActionProcessor actionProcessor) : IActionHandler<TryCompleteAsAutoActivity, bool>
  {
    public bool Invoke(TryCompleteAsAutoActivity action)
    {
      // Not automatic: nothing happens, so the caller goes on with its own handling.
      if (!action.Activity.IsAuto)
      {
        return false;
      }

      // The voted paths are copied into a new list for CompleteActivity.
      actionProcessor.Process(new CompleteActivity(action.Activity, action.ActivityAssignment, action.PathsToVote.ToList(), action.WorkflowValidator));
      return true;
    }
  }
}
