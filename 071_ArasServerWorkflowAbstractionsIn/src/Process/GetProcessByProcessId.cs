/*
 * Same shape as the activity-id lookup, but keyed by a process id; the declared result is again a
 * WorkflowProcess.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process
{
    public sealed class GetProcessByProcessId : IAction<WorkflowProcess>
    {
        public string ProcessId {
            get;
        }

        public GetProcessByProcessId(string processId)
        {
            this.ProcessId = processId;
        }
    }
}
