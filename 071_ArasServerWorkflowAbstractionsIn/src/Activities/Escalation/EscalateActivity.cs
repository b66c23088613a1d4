/*
 * Bundles a workflow activity, its process and assignment, and escalation settings into one
 * mediator action with no result.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;

/// <summary>
/// As a positional record, two requests with equal members compare equal, and the members cannot be
/// reassigned after construction.
/// </summary>
public sealed record EscalateActivity(
	WorkflowProcessActivity Activity,
	WorkflowProcess WorkflowProcess,
	ActivityAssignment ActivityAssignment,
	bool IgnoreActivityState,
	string EscalateTo,
	bool IsRequired,
	string VotingWeight) : IAction;
