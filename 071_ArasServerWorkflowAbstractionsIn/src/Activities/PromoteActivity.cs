/*
 * Mediator action naming an activity by id and a target state; it returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class PromoteActivity : IAction
{
    /// <summary>
    /// Reads only the activity's Id, so a null activity throws before the other constructor runs.
    /// </summary>
    public PromoteActivity(WorkflowProcessActivity activity, string toState) :
        this(activity.Id, toState)
    {
    }

    public PromoteActivity(string activityId, string toState)
    {
        ActivityId = activityId;
        ToState = toState;
    }

    public string ActivityId { get; }

    public string ToState { get; }
}
