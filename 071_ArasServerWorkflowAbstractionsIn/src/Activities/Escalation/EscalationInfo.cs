namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;

/// <summary>
/// Represents information about a workflow activity that should be escalated.
/// </summary>
/// <param name="ActivityId">Workflow activity ID.</param>
/// <param name="OldAssignmentId">Current assignee (assignment) ID.</param>
/// <param name="Weight">Voting weight.</param>
/// <param name="ProcessId">Workflow process ID.</param>
/// <param name="CurrentProcess">Process state.</param>
/// <param name="ProcessCreatedBy">User (user ID) who started the workflow process.</param>
/// <param name="EscalateTo">Who to escalate to.</param>
public sealed record EscalationInfo(
	string ActivityId,
	string OldAssignmentId,
	string Weight,
	string ProcessId,
	WorkflowProcess CurrentProcess,
	string ProcessCreatedBy,
	string EscalateTo);
