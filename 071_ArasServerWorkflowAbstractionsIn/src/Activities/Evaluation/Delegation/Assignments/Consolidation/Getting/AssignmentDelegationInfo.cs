/*
 * Immutable record holding an id, an integer voting weight and a path string, with value-based
 * equality.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting;

public sealed record AssignmentDelegationInfo (
	string Id,
	int VotingWeight,
	string PathToComplete
);
