/*
 * Finds the items a workflow process is attached to through floating links: distinct source type
 * and source id pairs from WORKFLOW rows whose related_id is the process and whose behavior is
 * float or hard_float.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.DataAccess;

namespace Aras.Server.Workflow.Activities.Activation.DataAccess;

internal sealed class GetProcessSourceInfoDataSetHandler : IActionHandler<GetProcessSourceInfoDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db;

    public GetProcessSourceInfoDataSetHandler(IDatabase db)
    {
        _db = db;
    }

    public IInnovatorDataSet Invoke(GetProcessSourceInfoDataSet action)
    {
        var innDb = _db.InnDatabase;
        // DISTINCT collapses repeated rows that link the same item to the process, so each pair
        // appears once. Rows with any other behavior value are left out by the filter.
        string sql = @"
SELECT DISTINCT [source_type] AS [itemtypeid], 
               [source_id]   AS [itemid] 
FROM   " + innDb.GetTableName("WORKFLOW") + @"
WHERE [related_id] = @process_id and ([behavior] = 'float' OR [behavior] = 'hard_float')";

        var parms = new InnovatorDBCommandParameterCollection();
        parms.Add("@process_id", InnovatorDataType.Item, action.ProcessId);

        return innDb.ExecuteSelectCommand(sql, parms);
    }
}
