/*
 * Bundles an activity, its assignment, a process validator and the paths to vote on into an
 * IAction<bool> request with a bool result.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record TryCompleteAsAutoActivity(
  WorkflowProcessActivity Activity,
  ActivityAssignment ActivityAssignment,
  WorkflowProcessValidation WorkflowValidator,
  IEnumerable<WorkflowProcessPath> PathsToVote
) : IAction<bool>;
