/*
 * Looks up the name of the single identity an assignment is delegated to, reading IDENTITY by the
 * DelegateTo id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities;

internal sealed class GetIdentityNamesForToIdentityTargetOnDelegateDataSetHandler(IDatabase database) : IActionHandler<GetIdentityNamesForToIdentityTargetOnDelegateDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityNamesForToIdentityTargetOnDelegateDataSet action)
    {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;
        InnovatorDBCommandParameterCollection parameters = [];
        // The id is bound as a parameter, not concatenated into the SQL. An id with no matching
        // identity simply yields no rows.
        string innovatorDbCommand = "SELECT [name] FROM " + innovatorDatabase.GetTableName("IDENTITY") + " WHERE [id]=@id";
        parameters.Add("@id", InnovatorDataType.Id, action.DelegateTo);
        return innovatorDatabase.ExecuteSelectCommand(innovatorDbCommand, parameters);
    }
}
