/*
 * Handles a mediator action by listing the workflow process paths that leave one activity. Each
 * row holds the path's id, name, default, override and complete flags, plus its source and target
 * activity ids, in SORT_ORDER.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths.DataAccess;

namespace Aras.Server.Workflow.Activities.Paths.DataAccess;

internal sealed class GetOutgoingPathsDataSetHandler(IDatabase db) : IActionHandler<GetOutgoingPathsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db = db;

    public IInnovatorDataSet Invoke(GetOutgoingPathsDataSet action)
    {
        var db = _db.InnDatabase;

        var activityTableName = db.GetTableName("Activity");
        var workflowProcessPathTableName = db.GetTableName("WORKFLOW_PROCESS_PATH");

        // The inner join drops any path whose RELATED_ID has no Activity row, and the CLONED_AS
        // filter keeps only paths whose target activity has CLONED_AS null.
        var sql = @$"SELECT wpp.[ID], 
       wpp.[NAME], 
       wpp.[IS_DEFAULT], 
       wpp.[IS_OVERRIDE], 
       wpp.[IS_COMPLETE], 
       wpp.[RELATED_ID], 
       wpp.[SOURCE_ID] 
FROM   {workflowProcessPathTableName} wpp 
       INNER JOIN {activityTableName} act 
         ON wpp.[RELATED_ID] = act.[ID] 
WHERE  wpp.SOURCE_ID = @activity_id 
       AND act.[CLONED_AS] IS NULL 
ORDER  BY wpp.[SORT_ORDER] ";

        var parms = new InnovatorDBCommandParameterCollection
        {
            { "@activity_id", InnovatorDataType.Id, action.ActivityId },
        };

        return db.ExecuteSelectCommand(sql, parms);
    }
}
