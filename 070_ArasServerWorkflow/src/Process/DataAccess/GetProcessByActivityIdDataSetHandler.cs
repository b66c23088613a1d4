/*
 * Looks up the workflow process that owns an activity by reading SOURCE_ID from the
 * WORKFLOW_PROCESS_ACTIVITY row whose RELATED_ID is that activity, and returns the process's id,
 * name, state, owner and other columns.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.DataAccess;

namespace Aras.Server.Workflow.Process.DataAccess
{
    internal sealed class GetProcessByActivityIdDataSetHandler : IActionHandler<GetProcessByActivityIdDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetProcessByActivityIdDataSetHandler(IDatabase db) =>
            _db = db;

        public IInnovatorDataSet Invoke(GetProcessByActivityIdDataSet action)
        {
            var innDatabase = _db.InnDatabase;

            // The subquery is compared with =, so it must yield at most one row: several link rows
            // for the activity make the query fail, and none gives an empty result set.
            var processQuery = $@"SELECT id, 
name, 
sub_of, 
locked_by_id, 
state, 
process_owner, 
created_by_id 
FROM   {innDatabase.GetTableName("WORKFLOW_PROCESS")}
WHERE  id = (SELECT source_id 
FROM   {innDatabase.GetTableName("WORKFLOW_PROCESS_ACTIVITY")}
WHERE  related_id = @id) ";

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.String, action.ActivityId },
            };

            var ids = innDatabase.ExecuteSelectCommand(processQuery, parameters);

            return ids;
        }
    }
}
