/*
 * Returns the name of the identity with the given id straight from the identity table, or null
 * when no such row exists. No alias join is involved, unlike the closed-by and creator lookups.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.Assignments;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report.Assignments
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetAssignmentIdentityAliasHandler : IActionHandler<GetAssignmentIdentityAlias, string>
    {
        private readonly IInnovatorDatabase _conn;

        public GetAssignmentIdentityAliasHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public string Invoke(GetAssignmentIdentityAlias action)
        {
            // The brackets quote the column names, and the id is bound as a parameter of the Id
            // type.
            string sql = "SELECT [name] FROM " + _conn.GetTableName("IDENTITY") + " WHERE [id]=@id";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, action.IdentityId);

            var dsA = _conn.ExecuteSelectCommand(sql, param);

            return dsA.Eof ? null : dsA.GetValue<string>("name");
        }
    }
}
