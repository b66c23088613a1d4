/*
 * Immutable request pairing an activity with its parent process, typed to return a
 * WorkflowProcessActivity.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed record CloneActivityIfClosed(
    WorkflowProcessActivity Activity,
    WorkflowProcess ParentProcess
) : IAction<WorkflowProcessActivity>;
