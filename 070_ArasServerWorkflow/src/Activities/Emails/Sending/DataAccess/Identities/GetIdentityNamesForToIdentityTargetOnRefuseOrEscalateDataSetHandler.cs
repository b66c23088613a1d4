/*
 * Fetches the name of the identity bound to one activity assignment. The inner query maps the
 * assignment id to its related_id, then the outer query reads that identity's name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class GetIdentityNamesForToIdentityTargetOnRefuseOrEscalateDataSetHandler(IDatabase database) : IActionHandler<GetIdentityNamesForToIdentityTargetOnRefuseOrEscalateDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityNamesForToIdentityTargetOnRefuseOrEscalateDataSet action)
    {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;
        InnovatorDBCommandParameterCollection parameters = [];
        string innovatorDbCommand =
            " SELECT [name] " +
            " FROM " + innovatorDatabase.GetTableName("IDENTITY") +
            " WHERE [id]=(" +
            "   SELECT [related_id] " +
            "   FROM " + innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT") +
            "   WHERE [id] = @id)";
        // Only the assignment id is bound. Because the subquery uses =, an id with no matching
        // assignment leaves the outer WHERE comparing with NULL, and the data set comes back
        // empty.
        parameters.Add("@id", InnovatorDataType.Id, action.ActivityAssignmentId);
        return innovatorDatabase.ExecuteSelectCommand(innovatorDbCommand, parameters);
    }
}
