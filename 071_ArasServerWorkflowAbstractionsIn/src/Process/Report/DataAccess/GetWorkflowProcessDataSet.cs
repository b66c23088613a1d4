/*
 * Data-access request for one process's rows, keyed by process id, whose declared result is an
 * IInnovatorDataSet rather than a typed WorkflowProcess.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess
{
    public sealed class GetWorkflowProcessDataSet : IAction<IInnovatorDataSet>
    {
        public GetWorkflowProcessDataSet(string processId)
        {
            this.ProcessId = processId;
        }

        public string ProcessId {
            get;
        }
    }
}
