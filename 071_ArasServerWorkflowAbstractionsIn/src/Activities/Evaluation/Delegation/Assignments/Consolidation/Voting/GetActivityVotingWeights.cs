/*
 * Mediator request selected by an activity id and a path; its handler returns a sequence of ints,
 * and the type fixes neither their count nor their order.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Voting;

public sealed record GetActivityVotingWeights (
	string ActivityId,
	string PathToComplete
) : IAction<IEnumerable<int>>;
