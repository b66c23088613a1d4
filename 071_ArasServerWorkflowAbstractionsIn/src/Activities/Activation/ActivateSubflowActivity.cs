/*
 * Immutable request record carrying an activity, its workflow process and source info, with no
 * declared result type.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed record ActivateSubflowActivity(
    WorkflowProcessActivity Activity,
    WorkflowProcess WorkflowProcessInfo,
    ProcessSourceInfo ProcessSource
) : IAction;
