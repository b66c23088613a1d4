/*
 * Result-less mediator command carrying an assignment id, an integer weight, a path and a comments
 * string.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

public sealed record UpdateVotingWeightAndCloseAssignment (
	string AssignmentId,
	int VotingWeight,
	string PathToComplete,
	string Comments
) : IAction;
