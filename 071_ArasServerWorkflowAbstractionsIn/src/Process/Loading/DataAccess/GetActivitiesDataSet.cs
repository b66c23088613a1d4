/*
 * Data-access request for one process's activity rows, declared to return an IInnovatorDataSet,
 * whereas GetActivities returns typed ActivityInfo items.
 */
using Aras.Mediator; // For IAction
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess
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
