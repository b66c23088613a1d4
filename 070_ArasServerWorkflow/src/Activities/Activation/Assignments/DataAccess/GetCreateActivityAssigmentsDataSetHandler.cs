/*
 * Reads the assignment rows of one activity. For every ACTIVITY_ASSIGNMENT row whose SOURCE_ID
 * equals the requested activity id, it returns the row id, the assigned identity, the voting
 * weight, the escalation target and the for-all-members flag.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.DataAccess;

namespace Aras.Server.Workflow.Activities.Activation.Assignments.DataAccess;

internal sealed class GetCreateActivityAssigmentsDataSetHandler : IActionHandler<GetCreateActivityAssigmentsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _db;

    public GetCreateActivityAssigmentsDataSetHandler(IDatabase db)
    {
        _db = db;
    }

    public IInnovatorDataSet Invoke(GetCreateActivityAssigmentsDataSet action)
    {
        InnovatorDatabase innDb = _db.InnDatabase;
        // The table name is resolved through the database object rather than written literally,
        // and the activity id is bound as a parameter instead of being placed in the text.
        string sql =
            "SELECT [ID], " +
            "       [RELATED_ID], " +
            "       [VOTING_WEIGHT], " +
            "       [ESCALATE_TO], " +
            "       [FOR_ALL_MEMBERS] " +
            $"FROM   {innDb.GetTableName("ACTIVITY_ASSIGNMENT")} " +
            "WHERE  [SOURCE_ID] = @id ";

        var dbParams = new InnovatorDBCommandParameterCollection();
        // Ids are bound with the Item data type, as in the other handlers here.
        dbParams.Add("@id", InnovatorDataType.Item, action.ActivityId);
        return innDb.ExecuteSelectCommand(sql, dbParams);
    }
}
