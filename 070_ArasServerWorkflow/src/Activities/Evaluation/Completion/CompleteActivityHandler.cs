/*
 * Completes a workflow activity and moves the process forward along the given paths. Each step is
 * dispatched as an action through the shared action processor. The steps are: close the activity,
 * refresh its mapped copy, and run each path. When the process is mapped, the activities the paths
 * lead to are then refreshed. Finally the next activities are restored and activated. One
 * WorkflowProcessValidation object is passed along and updated by the refresh steps, so later
 * steps see the reloaded activities and paths.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion
{
  internal sealed class CompleteActivityHandler : IActionHandler<Abstractions.Internal.Activities.Evaluation.Completion.CompleteActivity>
  {
    private readonly IActionProcessor _actionProcessor;

    public CompleteActivityHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.CompleteActivity action)
    {
      CompleteActivity(action.CurrentActivity, action.CurrentAssignment, action.ListOfPathsToRun, action.WorkflowProcessValidation);
    }

    private void CompleteActivity(Abstractions.Internal.WorkflowProcessActivity currentActivity, ActivityAssignment currentAssignment, List<WorkflowProcessPath> listOfPathsToRun, Abstractions.Internal.WorkflowProcessValidation processValidation)
    {
      // A null activity makes the whole call a no-op, so nothing is closed, refreshed or run.
      if (currentActivity == null)
        return;
      
      _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Closing.CloseActivity(currentActivity, currentAssignment, processValidation.Process));
      _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshMappedActivity(currentActivity.Id, processValidation));
      
      // With a null or empty path list the activity is only closed and refreshed, and no following
      // activity is restored or activated.
      if (listOfPathsToRun != null && listOfPathsToRun.Count > 0)
      {
        // IsMapped is read before the paths run, and it alone decides whether the targets of the
        // paths are refreshed.
        bool refreshMappedActivities = processValidation.IsMapped;
        _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.RunThroughPathList(listOfPathsToRun));
        if (refreshMappedActivities)
        {
          _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshAllRelatedActivites(listOfPathsToRun, processValidation));
        }
        
        List<Abstractions.Internal.WorkflowProcessActivity> postActivityList = _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.GetRelatedPathActivities(listOfPathsToRun, processValidation));
        
        _actionProcessor.Process(new Abstractions.Internal.Activities.Validation.RestoreActivitiesIfRequires(postActivityList, processValidation));
        // Activation is dispatched twice over the same list, first with false and then with true,
        // in this order.
        _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Activation.ActivateActivities(postActivityList, false));
        _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Activation.ActivateActivities(postActivityList, true));
      }
    }
  }
}
