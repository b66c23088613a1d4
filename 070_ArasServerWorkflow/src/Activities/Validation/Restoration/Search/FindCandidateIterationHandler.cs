/*
 * Walks forward from a start activity along complete outgoing paths. It collects every closed
 * activity it reaches into the shared restoredActivities list, recursing through the action
 * processor for each next activity.
 */
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Search;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Search;

internal sealed class FindCandidateIterationHandler : Mediator.IActionHandler<FindCandidateIteration, WorkflowProcessActivity>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public FindCandidateIterationHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public WorkflowProcessActivity Invoke(FindCandidateIteration action)
    {
        var startActivity = action.StartActivity;
        var restoredActivities = action.RestoredActivities;
        var processValidation = action.ProcessValidation;

        var current = startActivity;
        // The Contains check marks activities already visited, so cycles end. For example, with
        // closed A to B to A over complete paths: A is added, B is added in the recursive call,
        // and the path back to A is skipped.
        if (!restoredActivities.Contains(startActivity) && startActivity.IsClosed)
        {
            // Add to restored activities collection
            restoredActivities.Add(startActivity);

            // Find outgoing path in the current workflow process
            var list = processValidation.FindOutgoingPaths(startActivity);

            // Go through all outgoing paths
            for (var i = 0; i < list.Count; i++)
            {
                // Only completed paths are followed; each target is looked up in MappedActivities
                // by the path's related id.
                if (list[i].IsComplete)
                {
                    var indexActivity = WorkflowProcessValidation.FindActivityListIndex(processValidation.MappedActivities, list[i].RelatedId);
                    var currentActivity = processValidation.MappedActivities[indexActivity];
                    if (currentActivity.IsClosed && !restoredActivities.Contains(currentActivity))
                    {
                        _ = _actionProcessor.Process(
                            new FindCandidateIteration(currentActivity, restoredActivities, processValidation)
                        );
                    }
                }
            }
        }

        // The start activity is returned unchanged; the walk's result is what it added to
        // restoredActivities.
        return current;
    }
}
