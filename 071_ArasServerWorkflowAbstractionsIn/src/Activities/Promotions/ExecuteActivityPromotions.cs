/*
 * Immutable action record bundling a workflow process, its event arguments and an activity-state
 * flag.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions;

public sealed record ExecuteActivityPromotions(
    WorkflowProcess WorkflowProcess,
    IWorkflowEventArgsImplementation WorkflowEventArgs,
    bool IgnoreActivityState) : IAction;
