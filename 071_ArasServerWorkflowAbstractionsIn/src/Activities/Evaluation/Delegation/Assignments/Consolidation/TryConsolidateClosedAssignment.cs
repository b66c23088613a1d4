using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation;

/// <summary>
/// Collapses closed assignment to multiple opened assignments if neccessary
/// </summary>
public sealed record TryConsolidateClosedAssignment(string ActivityId, string AssignmentId, string DelegateTo, string Comments) : IAction<ConsolidationResult>;
