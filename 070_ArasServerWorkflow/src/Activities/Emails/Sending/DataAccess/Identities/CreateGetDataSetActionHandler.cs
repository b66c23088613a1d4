/*
 * Chooses which identity-names query action to build from the workflow event type and the email's
 * target string. It only builds the action; GetIdentityNamesDataSetHandler runs it, and a null
 * return means no query applies.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class CreateGetDataSetActionHandler : IActionHandler<CreateGetDataSetAction, IAction<IInnovatorDataSet>>
{
    public IAction<IInnovatorDataSet> Invoke(CreateGetDataSetAction action)
    {
        var eventArgs = action.EventArgs;
        var email = action.Email;
        var eventType = eventArgs.EventType;
        var activityId = eventArgs.Activity.Id;

        // Project abort is checked before the target, so it overrides every target and always
        // queries by the current assignment's id.
        if (eventType == WorkflowEvent.ProjectAbort)
        {
            return new GetIdentityNamesIgnoringTargetDataSet(eventArgs.CurrentAssignment.Id);
        }

        var target = email.Target;

        // Targets are compared ordinally, so the case must match exactly; an unknown or null
        // target falls through to the final null.
        if (string.Equals(target, "alternate", StringComparison.Ordinal))
        {
            return new GetIdentityNamesForAlternateTargetDataSet(email.AlternateIdentity);
        }

        if (string.Equals(target, "all_assignments", StringComparison.Ordinal))
        {
            return new GetIdentityNamesForAllAssignmentsTargetDataSet(activityId);
        }

        if (string.Equals(target, "open_assignments", StringComparison.Ordinal))
        {
            return new GetIdentityNamesForOpenAssignmentsTargetDataSet(activityId);
        }

        if (string.Equals(target, "closed_assignments", StringComparison.Ordinal))
        {
            return new GetIdentityNamesForClosedAssignmentsTargetDataSet(activityId);
        }

        if (string.Equals(target, "from_identity", StringComparison.Ordinal))
        {
            // From-identity applies only to delegate, refuse and escalate events, all of which
            // query by the current assignment; any other event returns null.
            switch (eventType)
            {
                case WorkflowEvent.OnDelegate:
                case WorkflowEvent.OnRefuse:
                case WorkflowEvent.OnEscalate:
                    return new GetIdentityNamesForFromIdentityTargetOnDelegateRefuseEscalateDataSet(eventArgs.CurrentAssignment.Id);
            }

            return null;
        }

        if (string.Equals(target, "to_identity", StringComparison.Ordinal))
        {
            // Delegate takes the DelegateTo value from the event args, while refuse and escalate
            // query by the new assignment's id instead; other events return null.
            if (eventType == WorkflowEvent.OnDelegate)
            {
                return new GetIdentityNamesForToIdentityTargetOnDelegateDataSet(eventArgs.DelegateTo);
            }

            if (eventType == WorkflowEvent.OnEscalate || eventType == WorkflowEvent.OnRefuse)
            {
                return new GetIdentityNamesForToIdentityTargetOnRefuseOrEscalateDataSet(eventArgs.NewAssignment.Id);
            }

            return null;
        }

        return null;
    }
}
