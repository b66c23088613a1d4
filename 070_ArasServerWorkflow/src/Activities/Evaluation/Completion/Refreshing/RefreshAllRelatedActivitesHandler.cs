/*
 * Refreshes the process validation after paths have run. It reloads the full path list of the
 * process, then refreshes the mapped activity at the related end of each path that was run.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Refreshing
{
  internal sealed class RefreshAllRelatedActivitesHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshAllRelatedActivites>
  {
    private readonly IActionProcessor _actionProcessor;

    public RefreshAllRelatedActivitesHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshAllRelatedActivites action)
    {
      Abstractions.Internal.WorkflowProcessValidation processValidation = action.ProcessValidation;
      // Paths is replaced for the whole process, not only for the paths that ran, and it is set
      // before any activity is refreshed.
      processValidation.Paths = _actionProcessor.Process(new Abstractions.Internal.Activities.Validation.GetAllPaths(processValidation.Process.Id));
      
      foreach (WorkflowProcessPath path in action.ListOfPathsToRun)
      {
        _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Refreshing.RefreshMappedActivity(path.RelatedId, processValidation));
      }
    }
  }
}
