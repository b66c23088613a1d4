/*
 * Finds the name behind the identity that closed an assignment. It looks up alias rows whose
 * source_id is the given closed-by id, joins each one to its identity, and returns the first row's
 * name, or null when nothing matches.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.Assignments;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report.Assignments
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetAssignmentClosedByIdentityAliasHandler : IActionHandler<GetAssignmentClosedByIdentityAlias, string>
    {
        private readonly IInnovatorDatabase _conn;

        public GetAssignmentClosedByIdentityAliasHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public string Invoke(GetAssignmentClosedByIdentityAlias action)
        {
            // The comma join with ali.related_id=ident.id in the WHERE clause works as an inner
            // join. There is no ORDER BY, so when there are several aliases the name returned is
            // whichever row the database yields first.
            string usersAliasSql = "SELECT name " +
                                   " FROM " + _conn.GetTableName("ALIAS") + " ali, " + _conn.GetTableName("IDENTITY") + " ident " +
                                   " WHERE ali.source_id=@id AND ali.related_id=ident.id";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, action.ClosedById);

            var dsUsersAlias = _conn.ExecuteSelectCommand(usersAliasSql, param);

            // Eof right after execution means no rows matched.
            return dsUsersAlias.Eof ? null : dsUsersAlias.GetValue<string>("name");
        }
    }
}
