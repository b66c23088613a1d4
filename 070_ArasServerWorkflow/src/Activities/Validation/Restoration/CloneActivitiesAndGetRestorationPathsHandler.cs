/*
 * For each restoration candidate found among the given activities, gathers its incoming and
 * outgoing paths into one list and clones the activity into the current process. The returned list
 * feeds the later path-completion step. Each candidate's clone is recorded on its wrapper through
 * ClonedAs.
 */
using System.Collections.Generic;

using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Search;

namespace Aras.Server.Workflow.Activities.Validation.Restoration;

internal sealed class CloneActivitiesAndGetRestorationPathsHandler : Mediator.IActionHandler<CloneActivitiesAndGetRestorationPaths, List<WorkflowProcessPath>>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public CloneActivitiesAndGetRestorationPathsHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public List<WorkflowProcessPath> Invoke(CloneActivitiesAndGetRestorationPaths action)
    {
        var activityValidationWrapList = action.Activities;
        var processValidation = action.ProcessValidation;
        var toBeCompletedPaths = new List<WorkflowProcessPath>();

        // FindRestorationCandidates is evaluated once, and the loop visits its results in order.
        foreach (var activityValidationWrap in _actionProcessor.Process(
            new FindRestorationCandidates(activityValidationWrapList, processValidation)
        ))
        {
            var incomingPaths = _actionProcessor.Process(new FindIncomingPaths(activityValidationWrap, processValidation));
            if (incomingPaths != null)
            {
                toBeCompletedPaths.AddNew(incomingPaths);
            }

            // The same variable is reused for the outgoing paths, which are merged into the same
            // list through AddNew.
            incomingPaths = processValidation.FindOutgoingPaths(activityValidationWrap);
            if (incomingPaths != null)
            {
                toBeCompletedPaths.AddNew(incomingPaths);
            }

            // The clone is created in the process held by processValidation. Storing it on the
            // wrapper keeps the copy reachable from the original activity's wrapper.
            var clonedActivity = _actionProcessor.Process(new CloneActivity(activityValidationWrap, processValidation.Process.Id));

            activityValidationWrap.ClonedAs = clonedActivity;
        }

        return toBeCompletedPaths;
    }
}
