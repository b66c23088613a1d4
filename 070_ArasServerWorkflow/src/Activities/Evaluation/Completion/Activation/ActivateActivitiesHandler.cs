/*
 * Activates each activity in a list whose IsAuto flag equals the requested flag and skips the
 * others.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Activation;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Activation
{
  internal sealed class ActivateActivitiesHandler : IActionHandler<ActivateActivities>
  {
    private readonly IActionProcessor _actionProcessor;

    public ActivateActivitiesHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(ActivateActivities action)
    {
      ActivateActivities(action.ActivityList, action.IsAutoFlag);
    }

    private void ActivateActivities(System.Collections.Generic.IList<WorkflowProcessActivity>? activityList, bool autoFlag)
    {
      // A null list is accepted and activates nothing.
      if (activityList != null)
      {
        foreach (var activity in activityList)
        {
          if (activity.IsAuto == autoFlag)
          {
            // When an activity has a ClonedAs copy, that copy is activated instead of the
            // original.
            var activityToActivate = activity.ClonedAs ?? activity;
            _actionProcessor.Process(new ActivateActivity(activityToActivate));
          }
        }
      }
    }
  }
}
