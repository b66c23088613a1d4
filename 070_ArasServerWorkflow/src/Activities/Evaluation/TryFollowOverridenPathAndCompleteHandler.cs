using System.Linq;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>
  /// Handles a vote that includes an override path; the bool result tells the caller whether the
  /// activity was already completed here.
  /// </summary>
  internal sealed class TryFollowOverridenPathAndCompleteHandler : IActionHandler<TryFollowOverridenPathAndComplete, bool>
  {
    private readonly IActionProcessor _actionProcessor;

    public TryFollowOverridenPathAndCompleteHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public bool Invoke(TryFollowOverridenPathAndComplete action)
    {
      // Only the first override path among the chosen ones is followed; any other chosen paths are
      // ignored once an override is present.
      var overridenPath = action.PathsToVote.FirstOrDefault(p => p.IsOverride);
      if (overridenPath is not null)
      {
        _actionProcessor.Process(
          new CompleteActivity(action.Activity, action.ActivityAssignment, [overridenPath], action.WorkflowValidator));
        return true;
      }

      return false;
    }
  }
}
