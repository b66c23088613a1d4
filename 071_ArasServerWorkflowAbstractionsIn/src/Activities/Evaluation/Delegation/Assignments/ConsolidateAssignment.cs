using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments;
/// <summary>
/// Collapses multiple consequitive assignments to delegate 
/// </summary>
public sealed record ConsolidateAssignment(string ActivityId, string AssignmentId, string DelegateTo, string Comments) : IAction<ConsolidationResult>;
