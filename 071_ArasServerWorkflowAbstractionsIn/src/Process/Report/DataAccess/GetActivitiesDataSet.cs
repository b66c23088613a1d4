/*
 * Report-side data-access request for one process's activity rows as an IInnovatorDataSet; it is a
 * separate type from the Loading request of the same name.
 */
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet
using Aras.Mediator; // For IAction

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess
{
    public sealed class GetActivitiesDataSet : IAction<IInnovatorDataSet>
    {
        public GetActivitiesDataSet(string processId)
        {
            this.ProcessId = processId;
        }

        public string ProcessId {
            get;
        }
    }
}
