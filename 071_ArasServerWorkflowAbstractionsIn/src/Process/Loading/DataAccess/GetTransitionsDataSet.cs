/*
 * Data-access request for transition rows, narrowed by a process id and an array of activity ids.
 * The array reference is stored as given rather than copied, so later changes the caller makes to
 * its elements show through ActivityIds.
 */
using Aras.Mediator; // For IAction
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess
{
    public sealed class GetTransitionsDataSet : IAction<IInnovatorDataSet>
    {
        public GetTransitionsDataSet(string processId, string[] activityIds)
        {
            this.ProcessId = processId;
            this.ActivityIds = activityIds;
        }

        public string ProcessId {
            get;
        }

        public string[] ActivityIds {
            get; 
        }
    }
}
