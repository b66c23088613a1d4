/*
 * Handles a GetActivityPathsDataSet action by selecting the ID and NAME of each
 * WORKFLOW_PROCESS_PATH row whose SOURCE_ID equals the action's activity id, returning the
 * database's result set unchanged.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing.DataAccess;

namespace Aras.Server.Workflow.Process.Closing.DataAccess
{
    internal sealed class GetActivityPathsDataSetHandler : IActionHandler<GetActivityPathsDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetActivityPathsDataSetHandler(IDatabase db) =>
            _db = db;

        public IInnovatorDataSet Invoke(GetActivityPathsDataSet action)
        {
            var innDatabase = _db.InnDatabase;

            // The activity id is sent as the @id parameter rather than written into the SQL text;
            // only the table name from GetTableName is concatenated.
            var getActivityPathsQuery = " SELECT [ID], [NAME]  FROM " +
                innDatabase.GetTableName("WORKFLOW_PROCESS_PATH") + " WHERE [SOURCE_ID]=@id";

            var parameters = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.String, action.ActivityId },
            };

            var activities = innDatabase.ExecuteSelectCommand(getActivityPathsQuery, parameters);

            return activities;
        }
    }
}
