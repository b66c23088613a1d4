/*
 * Result-less mediator command; unlike its sibling records it is a class, so instances compare by
 * reference.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

public sealed class UpdateAssignmentVotingWeight (
	string assignmentId,
	int votingWeight
) : IAction {
	public string AssignmentId { get; } = assignmentId;
	public int VotingWeight { get; } = votingWeight;
}
