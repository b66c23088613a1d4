/*
 * Mediator request over activity assignments whose handler returns a dictionary mapping string
 * keys to short counts.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed record CalculateVoteTally(IEnumerable<ActivityAssignment> ActivityAssignments) :
#pragma warning disable CA1859
    IAction<Dictionary<string, short>>;
#pragma warning restore CA1859
