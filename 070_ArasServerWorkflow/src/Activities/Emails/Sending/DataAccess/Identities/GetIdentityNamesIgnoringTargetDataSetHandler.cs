/*
 * Returns the names of identities on one activity assignment. It joins ACTIVITY_ASSIGNMENT to
 * IDENTITY and keys on the assignment id rather than an activity id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class GetIdentityNamesIgnoringTargetDataSetHandler(IDatabase database) : IActionHandler<GetIdentityNamesIgnoringTargetDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityNamesIgnoringTargetDataSet action)
    {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;
        InnovatorDBCommandParameterCollection innovatorDbCommandParameterCollection = [];
        // There is no closed_on filter, so a closed assignment still yields its identity. A
        // disabled assignment does not, and DISTINCT keeps one row per name.
        string innovatorDbCommand = $"""
SELECT DISTINCT [i].[name] 
FROM   {innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT")} AS [a], 
       {innovatorDatabase.GetTableName("IDENTITY")} AS [i] 
WHERE  [a].[id] = @id 
       AND [a].[related_id] = [i].[id] 
       AND [a].[is_disabled] = @is_disabled 
""";
        innovatorDbCommandParameterCollection.Add("@id", InnovatorDataType.Id, action.ActivityAssignmentId);
        // The string "0" selects assignments stored as not disabled.
        innovatorDbCommandParameterCollection.Add("@is_disabled", InnovatorDataType.String, "0");
        return innovatorDatabase.ExecuteSelectCommand(innovatorDbCommand, innovatorDbCommandParameterCollection);
    }
}
