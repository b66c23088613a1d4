/*
 * Report request for one process's activities, declared to yield WorkflowActivity items that carry
 * only an id, a name and a state.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class GetActivities : IAction<IEnumerable<WorkflowActivity>>
    {
        public GetActivities(string processId)
        {
            this.ProcessId = processId;
        }

        public string ProcessId {
            get;
        }
    }
}
