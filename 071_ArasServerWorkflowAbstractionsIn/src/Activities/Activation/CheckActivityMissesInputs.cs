/*
 * Immutable request holding one workflow activity, typed to return a bool.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed record CheckActivityMissesInputs(
    WorkflowProcessActivity Activity
) : IAction<bool>;
