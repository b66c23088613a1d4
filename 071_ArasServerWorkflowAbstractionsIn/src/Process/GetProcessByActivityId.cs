/*
 * Request whose IAction<WorkflowProcess> signature names a WorkflowProcess as its result, carrying
 * only an activity id, stored unchecked.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process
{
    public sealed class GetProcessByActivityId : IAction<WorkflowProcess>
    {
        public string ActivityId {
            get;
        }

        public GetProcessByActivityId(string activityId)
        {
            this.ActivityId = activityId;
        }
    }
}
