/*
 * Lists the names of identities that hold open, enabled assignments on one activity.
 * ACTIVITY_ASSIGNMENT is joined to IDENTITY through related_id and filtered on the activity id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class GetIdentityNamesForOpenAssignmentsTargetDataSetHandler(IDatabase database) : IActionHandler<GetIdentityNamesForOpenAssignmentsTargetDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityNamesForOpenAssignmentsTargetDataSet action)
    {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;
        InnovatorDBCommandParameterCollection innovatorDbCommandParameterCollection = [];
        // DISTINCT reduces an identity assigned more than once to a single name. closed_on IS NULL
        // drops finished assignments, so an activity whose assignments are all closed yields an
        // empty set.
        string innovatorDbCommand =
            " SELECT DISTINCT [i].[name] " +
            " FROM " + innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT") + " AS [a], " + innovatorDatabase.GetTableName("IDENTITY") + " AS [i] " +
            " WHERE [a].[source_id]=@id AND [a].[related_id]=[i].[id] " +
            "   AND [a].[is_disabled] = @is_disabled AND [a].[closed_on] IS NULL";
        innovatorDbCommandParameterCollection.Add("@id", InnovatorDataType.Id, action.ActivityId);
        // is_disabled is bound as the string "0", so only assignments stored as not disabled
        // match.
        innovatorDbCommandParameterCollection.Add("@is_disabled", InnovatorDataType.String, "0");
        return innovatorDatabase.ExecuteSelectCommand(innovatorDbCommand, innovatorDbCommandParameterCollection);
    }
}
