/*
 * Records a workflow process's state change in two steps. It first stamps a date column on the
 * process row with the current UTC time. It then promotes the Workflow Process item to the target
 * state through the lifecycle action.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Process;

internal sealed class PromoteProcessHandler : IActionHandler<PromoteProcess>
{
    private readonly IDatabase _db;
    private readonly IActionProcessor _actionProcessor;

    public PromoteProcessHandler(
        IDatabase db,
        IActionProcessor actionProcessor)
    {
        _db = db;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(PromoteProcess action)
    {
        InnovatorDatabase db = _db.InnDatabase;

        // Only the exact text "Active" picks active_date; any other state, such as "Closed" or
        // lowercase "active", writes closed_date.
        string dateField = string.Equals(action.ToState, "Active", StringComparison.Ordinal)
            ? "[active_date]"
            : "[closed_date]";

        string sql = $"UPDATE {db.GetTableName("WORKFLOW_PROCESS")}\r\nSET    {dateField} = @utcNow \r\nWHERE  [id] = @id ";

        var parms = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Id, action.Process.Id },
            { "@utcNow", InnovatorDataType.Date, DateTime.UtcNow }
        };

        db.ExecuteSQL(sql, parms);

        _actionProcessor.Process(
            new PromoteItemByIdList("Workflow Process", action.Process.Id, action.ToState, null));
    }
}
