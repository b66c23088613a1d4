/*
 * Looks up the name of the identity attached to one activity assignment. A subquery takes the
 * assignment's related_id, and the outer query reads that identity's name. The raw data set goes
 * back to the mediator caller.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class GetIdentityNamesForFromIdentityTargetOnDelegateRefuseEscalateDataSetHandler(IDatabase database) : IActionHandler<GetIdentityNamesForFromIdentityTargetOnDelegateRefuseEscalateDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityNamesForFromIdentityTargetOnDelegateRefuseEscalateDataSet action)
    {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;
        InnovatorDBCommandParameterCollection parameters = [];
        // The subquery is compared with =, so it must return at most one related_id. If the
        // assignment id matches nothing, the outer WHERE compares against NULL and the result set
        // is empty.
        string innovatorDbCommand =
            " SELECT [name] " +
            " FROM " + innovatorDatabase.GetTableName("IDENTITY") +
            " WHERE [id]=(" +
            "   SELECT [related_id] " +
            "   FROM " + innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT") +
            "   WHERE [id]=@id)";
        parameters.Add("@id", InnovatorDataType.Id, action.ActivityAssignmentId);
        return innovatorDatabase.ExecuteSelectCommand(innovatorDbCommand, parameters);
    }
}
