/*
 * Report request for one process by id; inside this namespace, WorkflowProcess resolves to the
 * Report class with six string fields.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class GetWorkflowProcess : IAction<WorkflowProcess>
    {
        public GetWorkflowProcess(string processId)
        {
            this.ProcessId = processId;
        }

        public string ProcessId {
            get;
        }
    }
}
