/*
 * Immutable request carrying an activity and its process, with no declared result.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;

using Aras.Mediator;

public sealed record GetAndCreateAssignments(
    WorkflowProcessActivity Activity,
    WorkflowProcess Process
) : IAction;
