/*
 * Mediator request with three id and path strings whose handler returns a plain int, so the type
 * has no missing-value case.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

public sealed record GetTotalVotingWeight (
	string ActivityAssignmentId,
	string ActivityId,
	string PathToComplete
) : IAction<int>;
