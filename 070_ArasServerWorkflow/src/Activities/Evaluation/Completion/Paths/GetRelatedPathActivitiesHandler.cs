/*
 * Maps each given path to the mapped activity at its related end, looking it up in the process
 * validation by the path's RelatedId.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths
{
  internal sealed class GetRelatedPathActivitiesHandler : IActionHandler<Abstractions.Internal.Activities.Evaluation.Completion.Paths.GetRelatedPathActivities, List<Abstractions.Internal.WorkflowProcessActivity>>
  {
    public List<Abstractions.Internal.WorkflowProcessActivity> Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.GetRelatedPathActivities action)
    {
      Abstractions.Internal.WorkflowProcessValidation processValidation = action.ProcessValidation;
      List<WorkflowProcessPath> pathList = action.PathList;
      
      List<Abstractions.Internal.WorkflowProcessActivity> postActivityList = null;
      // Returns null, not an empty list, in three cases: the process is not mapped, the path list
      // is null, or no path leads to a mapped activity. Paths whose target is not found are
      // skipped. Two paths to the same activity add it twice, e.g. paths A→X and B→X give [X, X].
      if (processValidation.IsMapped && pathList != null)
      {
        postActivityList = new List<Abstractions.Internal.WorkflowProcessActivity>();
        for (int i = 0; i < pathList.Count; i++)
        {
          WorkflowProcessPath path = pathList[i];
          Abstractions.Internal.WorkflowProcessActivity activity = processValidation.FindMappedActivity(path.RelatedId);
          if (activity != null)
            postActivityList.Add(activity);
        }
        if (postActivityList.Count == 0)
          postActivityList = null;
      }

      return postActivityList;
    }
  }
}
