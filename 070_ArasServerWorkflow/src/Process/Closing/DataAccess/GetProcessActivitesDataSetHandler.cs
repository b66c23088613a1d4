/*
 * Finds the activities of a workflow process that are in the Active state by joining ACTIVITY to
 * WORKFLOW_PROCESS_ACTIVITY, whose SOURCE_ID is the process and RELATED_ID the activity, and
 * returns the ID, NAME and STATE of each match as a dataset.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing.DataAccess;

namespace Aras.Server.Workflow.Process.Closing.DataAccess
{
    internal sealed class GetProcessActivitesDataSetHandler : IActionHandler<GetProcessActivitesDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetProcessActivitesDataSetHandler(IDatabase db) =>
            _db = db;

        public IInnovatorDataSet Invoke(GetProcessActivitesDataSet action)
        {
            var innDatabase = _db.InnDatabase;

            // The comma join with the link condition in WHERE acts as an inner join, so an
            // activity with no link row to this process never appears.
            var query = $@"SELECT [act].[ID], 
[act].[NAME], 
[act].[STATE] 
FROM   {innDatabase.GetTableName("ACTIVITY")} AS [act], 
{innDatabase.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} AS [wpa] 
WHERE  [act].[STATE] = @state 
AND [act].[ID] = [wpa].[RELATED_ID] 
AND [wpa].[SOURCE_ID] = @id ";

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.String, action.ProcessId },
                { "@state", InnovatorDataType.Text, "Active" },
            };

            var activities = innDatabase.ExecuteSelectCommand(query, parameters);

            return activities;
        }
    }
}
