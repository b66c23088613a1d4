/*
 * Mediator action naming an activity and its old assignment by id; it returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class DisableEscalatedActivityAssignment(string activityId, string oldAssignmentId) : IAction
{
    /// <summary>
    /// Copies both ids from an escalation record, so callers holding an EscalationInfo need not
    /// unpack it.
    /// </summary>
    public DisableEscalatedActivityAssignment(Escalation.EscalationInfo escalation) :
        this(escalation.ActivityId, escalation.OldAssignmentId)
    {
    }

    public string ActivityId => activityId;

    public string OldAssignmentId => oldAssignmentId;
}
