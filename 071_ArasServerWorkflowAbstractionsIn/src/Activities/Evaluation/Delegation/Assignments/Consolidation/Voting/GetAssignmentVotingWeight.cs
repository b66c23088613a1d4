/*
 * Mediator request for one assignment; the nullable int result lets a handler report no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

public sealed record GetAssignmentVotingWeight (
	string AssignmentId
) : IAction<int?>;
