/*
 * Answers a GetIdentityMembersIdsDataSet action by running one parameterized select that returns
 * the related_id of each MEMBER row whose source_id is the given identity, joined to IDENTITY so
 * rows come back only if that identity row exists.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities.DataAccess;

namespace Aras.Server.Workflow.Activities.Activation.Assignments.Creation.Identities.DataAccess;

internal sealed class GetIdentityMembersIdsDataSetHandler(IDatabase database)
    : IActionHandler<GetIdentityMembersIdsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetIdentityMembersIdsDataSet action)
    {
        InnovatorDatabase innDb = _database.InnDatabase;
        // Table names come from GetTableName rather than literals; only the identity id varies per
        // call.
        string sqlCommand = @" SELECT member.related_id " +
                            @" FROM " + _database.InnDatabase.GetTableName("MEMBER") + @" member, " + _database.InnDatabase.GetTableName("IDENTITY") + @" ident " +
                            @" WHERE member.source_id=@id AND ident.id=member.source_id";
        InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
        // The identity id is bound as an Id-typed parameter, never concatenated into the SQL text.
        parameters.Add("@id", InnovatorDataType.Id, action.IdentityId);
        return innDb.ExecuteSelectCommand(sqlCommand, parameters);
    }
}
