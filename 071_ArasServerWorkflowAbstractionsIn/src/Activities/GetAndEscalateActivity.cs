/*
 * Mediator action wrapping a single escalation record; its handler returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class GetAndEscalateActivity(Escalation.EscalationInfo escalation) : IAction
{
    public Escalation.EscalationInfo Escalation => escalation;
}
