/*
 * Escalates an activity described by an escalation record. It loads the activity and the old
 * assignment by id, then sends an EscalateActivity marked as required, with the escalation's
 * target and weight.
 */
using Aras.Server.Core;
using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Activities;

internal sealed class GetAndEscalateActivityHandler : Mediator.IActionHandler<GetAndEscalateActivity>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public GetAndEscalateActivityHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(GetAndEscalateActivity action)
    {
        var escalation = action.Escalation;
        // An InnovatorServerException from loading or escalating is swallowed, so this escalation
        // is skipped without reaching the caller; other exception types still propagate.
        try
        {
            var currentProcessActivity = _actionProcessor.Process(new GetActivity(escalation.ActivityId));
            var oldAssignmentInfo = _actionProcessor.Process(new GetActivityAssignmentById(escalation.OldAssignmentId));
            _actionProcessor.Process(
                new EscalateActivity(
                    currentProcessActivity,
                    escalation.CurrentProcess,
                    oldAssignmentInfo,
                    IgnoreActivityState: false,
                    escalation.EscalateTo,
                    IsRequired: true,
                    escalation.Weight)
                );
        }
        catch (InnovatorServerException)
        {
        }
    }
}
