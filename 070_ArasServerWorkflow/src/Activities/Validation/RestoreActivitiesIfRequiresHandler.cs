/*
 * Restores activities in three steps. It clones the restoration candidates and collects their
 * paths, reduces those paths to the ids that must be completed, then completes those paths.
 */
using System.Collections.Generic;

using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;

namespace Aras.Server.Workflow.Activities.Validation;

internal sealed class RestoreActivitiesIfRequiresHandler : Mediator.IActionHandler<RestoreActivitiesIfRequires>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public RestoreActivitiesIfRequiresHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(RestoreActivitiesIfRequires action)
    {
        RestoreIfRequires(action.FromActivities, action.WorkflowProcessValidation);
    }

    private void RestoreIfRequires(List<WorkflowProcessActivity> fromActivities, WorkflowProcessValidation processValidation)
    {
        // Cloning runs first because its returned path list is the input for choosing the path
        // ids.
        var toBeCompletedPaths = _actionProcessor.Process(
            new CloneActivitiesAndGetRestorationPaths(fromActivities, processValidation)
            );
        var toBeCompletedPathsIds = _actionProcessor.Process(
            new GetMustCompletePathsIds(toBeCompletedPaths, processValidation)
            );
        // All chosen ids go as one array to a single CompletePaths action.
        _actionProcessor.Process(new CompletePaths(toBeCompletedPathsIds.ToArray()));
    }
}
