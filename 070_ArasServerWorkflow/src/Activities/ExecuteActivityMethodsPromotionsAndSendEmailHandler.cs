/*
 * Runs the three side effects of a workflow event in a fixed order: activity methods, then
 * lifecycle promotions, then workflow emails, each sent as its own action with the same event
 * args.
 */
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions;

namespace Aras.Server.Workflow.Activities;

internal sealed class ExecuteActivityMethodsPromotionsAndSendEmailHandler : Mediator.IActionHandler<ExecuteActivityMethodsPromotionsAndSendEmail>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public ExecuteActivityMethodsPromotionsAndSendEmailHandler(
        Mediator.IActionProcessor actionProcessor
    )
    {
        _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Passes IgnoreActivityState through explicitly, so the parameter default is not used on this
    /// path.
    /// </summary>
    public void Invoke(ExecuteActivityMethodsPromotionsAndSendEmail action)
    {
        ExecuteActivityMethodsPromotionsAndSendEmail(
            action.WorkflowProcess,
            action.WorkflowEventArgs,
            action.IgnoreActivityState
        );
    }

    /// <summary>
    /// Only the promotion step takes ignoreActivityState; methods and emails get just the event
    /// args. An exception in an earlier step stops the later ones from running.
    /// </summary>
    private void ExecuteActivityMethodsPromotionsAndSendEmail(
        WorkflowProcess workflowProcess,
        IWorkflowEventArgsImplementation workflowEventArgs,
        bool ignoreActivityState = false)
    {
        _actionProcessor.Process(
            new ExecuteActivityMethods(workflowEventArgs)
            );

        _actionProcessor.Process(
            new ExecuteActivityPromotions(workflowProcess, workflowEventArgs, ignoreActivityState)
            );

        _actionProcessor.Process(
            new SendWorkflowEmails(workflowProcess, workflowEventArgs)
            );
    }
}
