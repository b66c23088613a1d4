/*
 * Mediator request keyed by an activity id and a path string; its handler returns an
 * IInnovatorDataSet, and the record holds only these two lookup strings.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting.DataAccess;

public sealed record GetActivityVotingWeightsDataSet (
	string ActivityId,
	string PathToComplete
) : IAction<IInnovatorDataSet>;
