/*
 * Bundles an activity, its assignment, a process validator and its outgoing paths into an
 * IAction<bool> request, so its result is a bool.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record TryCheckAssignmentsAndComplete(
  WorkflowProcessActivity Activity,
  ActivityAssignment ActivityAssignment,
  WorkflowProcessValidation WorkflowValidator,
  IEnumerable<WorkflowProcessPath> OutgoingPaths
) : IAction<bool>;
