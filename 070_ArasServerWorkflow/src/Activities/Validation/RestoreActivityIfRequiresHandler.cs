/*
 * Wraps a single activity in a list and hands it to the multi-activity restoration.
 */
using System.Collections.Generic;

using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;

namespace Aras.Server.Workflow.Activities.Validation;

internal sealed class RestoreActivityIfRequiresHandler : Mediator.IActionHandler<RestoreActivityIfRequires>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public RestoreActivityIfRequiresHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(RestoreActivityIfRequires action)
    {
        // A null FromActivity leaves the list null rather than empty, and that null is passed on
        // unchanged to RestoreActivitiesIfRequires.
        List<WorkflowProcessActivity> activities = null;
        if (action.FromActivity != null)
        {
            activities = [];
            activities.Add(action.FromActivity);
        }

        _actionProcessor.Process(
            new RestoreActivitiesIfRequires(activities, action.WorkflowProcessValidation)
            );
    }
}
