/*
 * Answers the GetAllPathsDataSet action with a data set of workflow process paths for one process,
 * sorted by path name. A path is returned when its source activity is linked to the process, and
 * only when neither its source nor its related activity has CLONED_AS set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.DataAccess;
using Autofac;

namespace Aras.Server.Workflow.Activities.Validation.DataAccess;

[ActionHandler]
internal sealed class GetAllPathsDataSetHandler : IActionHandler<GetAllPathsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db;

    public GetAllPathsDataSetHandler(IDatabase db)
    {
        _db = db;
    }

    public IInnovatorDataSet Invoke(GetAllPathsDataSet action)
    {
        InnovatorDatabase innDatabase = _db.InnDatabase;

        // The join on wpa.RELATED_ID = wpp.SOURCE_ID keeps paths that leave an activity of the
        // process; joining ACTIVITY on RELATED_ID filters out cloned target activities.
        string sql =
          $@"SELECT wpp.[ID], wpp.[NAME], wpp.[IS_DEFAULT], wpp.[IS_OVERRIDE], wpp.[IS_COMPLETE], wpp.[SOURCE_ID], wpp.[RELATED_ID] 
FROM   {innDatabase.GetTableName("WORKFLOW_PROCESS_PATH")} wpp 
INNER JOIN {innDatabase.GetTableName("ACTIVITY")} act 
ON wpp.[RELATED_ID] = act.[ID] 
INNER JOIN {innDatabase.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} wpa 
ON wpa.[RELATED_ID] = wpp.[SOURCE_ID] 
WHERE  wpa.[SOURCE_ID] = @process_id 
AND act.[CLONED_AS] IS NULL 
AND wpp.[SOURCE_ID] IN (SELECT ID FROM innovator.ACTIVITY WHERE CLONED_AS is NULL) 
ORDER  BY wpp.[NAME] ";

        InnovatorDBCommandParameterCollection sqlParameters = [];
        // The process id is bound as a string parameter instead of being placed in the SQL text.
        sqlParameters.Add("@process_id", InnovatorDataType.String, action.ProcessId);

        return innDatabase.ExecuteSelectCommand(sql, sqlParameters);
    }
}
