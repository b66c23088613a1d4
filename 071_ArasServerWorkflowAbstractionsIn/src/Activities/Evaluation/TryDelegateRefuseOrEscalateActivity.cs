/*
 * Bundles the evaluation arguments, the chosen path as a PathArg, the activity, process,
 * assignment and assignee id into an IAction<bool> request.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record TryDelegateRefuseOrEscalateActivity(
  EvaluateActivityArgs EvaluateActivityArgs,
  PathArg PathContext,
  WorkflowProcessActivity Activity,
  WorkflowProcess Process,
  ActivityAssignment Assignment,
  string AssigneeId
) : IAction<bool>;
