/*
 * Data-access request for the assignment rows of one activity, returned as an IInnovatorDataSet;
 * Report's GetActivityAssignments is its typed counterpart.
 */
using Aras.Server.Core.Abstractions.Internal; // For IInnovatorDataSet
using Aras.Mediator; // For IAction

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess
{
    public sealed class GetActivityAssignmentsDataSet : IAction<IInnovatorDataSet>
    {
        public GetActivityAssignmentsDataSet(string activityId)
        {
            this.ActivityId = activityId;
        }

        public string ActivityId {
            get;
        }
    }
}
