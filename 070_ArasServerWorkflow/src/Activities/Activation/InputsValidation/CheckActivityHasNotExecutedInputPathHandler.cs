/*
 * Reports whether an activity still has at least one incoming path that is neither complete nor
 * disabled and that comes from an activity that has not been cloned. It returns true when the
 * query yields any row.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.InputsValidation;

namespace Aras.Server.Workflow.Activities.Activation.InputsValidation;

internal sealed class CheckActivityHasNotExecutedInputPathHandler : IActionHandler<CheckActivityHasNotExecutedInputPath, bool>
{
    private readonly IDatabase _db;

    public CheckActivityHasNotExecutedInputPathHandler(IDatabase db)
    {
        _db = db;
    }

    public bool Invoke(CheckActivityHasNotExecutedInputPath action)
    {
        var innDb = _db.InnDatabase;
        var activityTableName = innDb.GetTableName("Activity");
        var pathTableName = innDb.GetTableName("WORKFLOW_PROCESS_PATH");
        // sqlNull supplies the database's null-replacement function. A null is_complete or
        // is_disabled is therefore read as '0' and compared with false, so a path with unset flags
        // still counts as open.
        string sql =
            $"SELECT wpp.id " +
            $"FROM   {pathTableName} wpp " +
            $"       INNER JOIN {activityTableName} act " +
            $"         ON wpp.source_id = act.id " +
            $"WHERE  wpp.related_id = @activity_id " +
            $"       AND {innDb.sqlNull()}(wpp.is_complete, @str_0) = @false " +
            $"       AND {innDb.sqlNull()}(wpp.is_disabled, @str_0) = @false " +
            $"       AND act.cloned_as IS NULL ";

        var parms = new InnovatorDBCommandParameterCollection();
        // The boolean false and the string '0' used as the null replacement are bound as separate
        // parameters with their own data types.
        parms.Add("@false", InnovatorDataType.Boolean, "0");
        parms.Add("@str_0", InnovatorDataType.String, "0");
        parms.Add("@activity_id", InnovatorDataType.Item, action.ActivityId);

        IInnovatorDataSet set = innDb.ExecuteSelectCommand(sql, parms);

        // Eof is false when at least one row came back, so the negation means an open input path
        // exists. An empty result gives false.
        return !set.Eof;
    }
}
