/*
 * Handles a mediator action by returning, as a data set, the RELATED_ID column of the
 * ACTIVITY_METHOD rows linked to one activity for one event. The table name is resolved through
 * the database.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution.DataAccess;

namespace Aras.Server.Workflow.Activities.Methods.Execution.DataAccess;

internal sealed class GetActivityMethodsIdsDataSetHandler(IDatabase db) : IActionHandler<GetActivityMethodsIdsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db = db;

    public IInnovatorDataSet Invoke(GetActivityMethodsIdsDataSet action)
    {
        var db = _db.InnDatabase;

        // Only the table name is interpolated into the SQL; the activity id and event name go in
        // as bound parameters, and rows come back in SORT_ORDER.
        var selectSql = $@"SELECT [RELATED_ID] 
FROM   {db.GetTableName("ACTIVITY_METHOD")}
WHERE  [SOURCE_ID] = @id 
       AND [EVENT] = @name 
ORDER  BY [SORT_ORDER] ";

        var dbCommand = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Id, action.ActivityId },
            { "@name", InnovatorDataType.String, action.EventName }
        };

        return db.ExecuteSelectCommand(selectSql, dbCommand);
    }
}
