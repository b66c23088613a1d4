/*
 * Mediator request carrying an activity id; its handler returns a WorkflowProcessActivity.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

public sealed class GetActivity(string activityId) : IAction<WorkflowProcessActivity>
{
    public string ActivityId => activityId;
}
