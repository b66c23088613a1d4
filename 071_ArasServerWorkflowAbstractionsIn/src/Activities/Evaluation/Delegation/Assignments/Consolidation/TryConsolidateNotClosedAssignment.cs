/*
 * Mediator request whose handler returns a bool; it carries an activity id, an assignment id and a
 * delegate-to string.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;

public sealed record TryConsolidateNotClosedAssignment (
	string ActivityId,
	string AssignmentId,
	string DelegateTo
) : IAction<bool>;
