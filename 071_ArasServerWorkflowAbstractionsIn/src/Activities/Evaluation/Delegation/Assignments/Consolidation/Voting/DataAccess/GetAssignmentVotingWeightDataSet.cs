/*
 * Mediator request taking a single assignment id string; its handler returns an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess;

public sealed record GetAssignmentVotingWeightDataSet (
	string AssignmentId
) : IAction<IInnovatorDataSet>;
