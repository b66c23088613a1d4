/*
 * Report request for the assignments of one activity, declared to yield WorkflowActivityAssignment
 * items; it is keyed by an activity id, not a process id.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class GetActivityAssignments : IAction<IEnumerable<WorkflowActivityAssignment>>
    {
        public GetActivityAssignments(string activityId)
        {
            this.ActivityId = activityId;
        }

        public string ActivityId {
            get;
        }
    }
}
