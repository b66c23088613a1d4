/*
 * Mediator action bundling a workflow process with its event arguments and a flag; it returns no
 * value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class ExecuteActivityMethodsPromotionsAndSendEmail(
    WorkflowProcess workflowProcess,
    IWorkflowEventArgsImplementation workflowEventArgs,
    bool ignoreActivityState = false) : IAction
{
    public WorkflowProcess WorkflowProcess => workflowProcess;

    public IWorkflowEventArgsImplementation WorkflowEventArgs => workflowEventArgs;

    /// <summary>
    /// False whenever the caller omits the third constructor argument.
    /// </summary>
    public bool IgnoreActivityState => ignoreActivityState;
}
