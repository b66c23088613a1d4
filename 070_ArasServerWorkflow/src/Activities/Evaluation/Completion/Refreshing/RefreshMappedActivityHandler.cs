/*
 * Replaces one entry of the mapped activity list with a freshly loaded copy of that activity,
 * wrapped for validation.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Refreshing
{
  internal sealed class RefreshMappedActivityHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshMappedActivity>
  {
    private readonly IActionProcessor _actionProcessor;

    public RefreshMappedActivityHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshMappedActivity action)
    {
      string activityId = action.ActivityId;
      Abstractions.Internal.WorkflowProcessValidation processValidation = action.ProcessValidation;
      
      // A null or empty id, or an id not present in MappedActivities (index -1), leaves the list
      // unchanged: no activity is loaded and none is added.
      if ( !string.IsNullOrEmpty(activityId))
      {
        int idx = Abstractions.Internal.WorkflowProcessValidation.FindActivityListIndex(processValidation.MappedActivities, activityId);
        if (idx != -1)
        {
          Abstractions.Internal.WorkflowProcessActivity activity = _actionProcessor.Process(new Abstractions.Internal.Activities.GetActivity(activityId));
          // The entry is replaced in place at the same index, so the list keeps its length and
          // order.
          processValidation.MappedActivities[idx] = new Abstractions.Internal.ActivityValidationWrap(activity);
        }
      }
    }
  }
}
