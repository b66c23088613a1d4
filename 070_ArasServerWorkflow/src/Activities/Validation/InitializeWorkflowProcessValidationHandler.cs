/*
 * Builds the WorkflowProcessValidation model for a process by loading all of its activities and
 * all of its paths.
 */
using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization;

namespace Aras.Server.Workflow.Activities.Validation;

internal sealed class InitializeWorkflowProcessValidationHandler : Mediator.IActionHandler<InitializeWorkflowProcessValidation, WorkflowProcessValidation>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public InitializeWorkflowProcessValidationHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public WorkflowProcessValidation Invoke(InitializeWorkflowProcessValidation action)
    {
        var workflowProcess = action.WorkflowProcess;
        // With a null process, the model is created without loading activities or paths, so no
        // database work is done.
        if (workflowProcess == null)
        {
            return new WorkflowProcessValidation(workflowProcess);
        }

        var activities = _actionProcessor.Process(new GetAllActivities(workflowProcess.Id));
        // Paths may be null when the process has none, and that null is passed into the model as
        // is.
        var paths = _actionProcessor.Process(new GetAllPaths(workflowProcess.Id));

        return new WorkflowProcessValidation(workflowProcess, activities, paths);
    }
}
