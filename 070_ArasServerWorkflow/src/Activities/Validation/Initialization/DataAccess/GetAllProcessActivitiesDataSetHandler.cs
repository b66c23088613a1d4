/*
 * Answers the GetAllProcessActivitiesDataSet action with a data set of activity ids linked to the
 * given process through WORKFLOW_PROCESS_ACTIVITY, leaving out activities whose CLONED_AS is set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization.DataAccess;
using Autofac;

namespace Aras.Server.Workflow.Activities.Validation.Initialization.DataAccess;

[ActionHandler]
internal sealed class GetAllProcessActivitiesDataSetHandler : IActionHandler<GetAllProcessActivitiesDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db;

    public GetAllProcessActivitiesDataSetHandler(IDatabase db)
    {
        _db = db;
    }

    public IInnovatorDataSet Invoke(GetAllProcessActivitiesDataSet action)
    {
        InnovatorDatabase innDatabase = _db.InnDatabase;

        // Table names go through GetTableName; the query has no ORDER BY, so the row order is not
        // fixed.
        string sql =
           $@"SELECT act.id 
FROM   {innDatabase.GetTableName("ACTIVITY")} act 
INNER JOIN {innDatabase.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} wpa 
ON act.id = wpa.related_id 
WHERE wpa.source_id = @id AND act.[CLONED_AS] IS NULL";

        InnovatorDBCommandParameterCollection sqlParameters = [];
        // The process id is bound to @id as a string parameter rather than placed in the SQL text.
        sqlParameters.Add("@id", InnovatorDataType.String, action.ProcessId);

        return innDatabase.ExecuteSelectCommand(sql, sqlParameters);
    }
}
