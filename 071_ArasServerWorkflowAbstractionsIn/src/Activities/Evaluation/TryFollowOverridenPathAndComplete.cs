using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>Completes the activity along the override path among PathsToVote; true when one was followed.</summary>
public sealed record TryFollowOverridenPathAndComplete(
  WorkflowProcessActivity Activity,
  ActivityAssignment ActivityAssignment,
  WorkflowProcessValidation WorkflowValidator,
  IEnumerable<WorkflowProcessPath> PathsToVote
) : IAction<bool>;
