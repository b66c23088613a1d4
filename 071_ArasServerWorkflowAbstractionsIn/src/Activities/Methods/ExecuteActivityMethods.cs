using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Methods;

/// <summary>
/// Represents a method to execute activity methods.
/// </summary>
public sealed class ExecuteActivityMethods : IAction
{
    /// <summary>
    /// Stores the passed arguments as given; null is not rejected here.
    /// </summary>
    public ExecuteActivityMethods(IWorkflowEventArgsImplementation workflowEventArgs) => WorkflowEventArgs = workflowEventArgs;

    /// <summary>
    /// Some workflow event arguments.
    /// </summary>
    public IWorkflowEventArgsImplementation WorkflowEventArgs { get; }
}
