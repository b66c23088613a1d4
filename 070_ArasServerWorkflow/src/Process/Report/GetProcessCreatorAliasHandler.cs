/*
 * Takes a process's creator id, finds the alias rows with that source, joins each one to its
 * identity, and returns the first name, or null when there is none. Invoke only turns the data set
 * from the query method into a single string.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetProcessCreatorAliasHandler : IActionHandler<GetProcessCreatorAlias, string>
    {
        private readonly IInnovatorDatabase _conn;

        public GetProcessCreatorAliasHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public string Invoke(GetProcessCreatorAlias action)
        {
            var usersAliasDataSet= GetUsersAlias(action.ProcessCreatorId);

            return usersAliasDataSet.Eof ? null : usersAliasDataSet.GetValue<string>("name");
        }
        /// <summary>
        /// This uses the same alias-to-identity comma join as the closed-by lookup. With no ORDER
        /// BY, several aliases leave it open which row comes first.
        /// </summary>
        private IInnovatorDataSet GetUsersAlias(string createdById)
        {
            string sql = " SELECT name " +
                         " FROM " + _conn.GetTableName("ALIAS") + " a, " + _conn.GetTableName("IDENTITY") + " i " +
                         " WHERE a.source_id=@id" +
                         "    AND a.related_id=i.id";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, createdById);

            return _conn.ExecuteSelectCommand(sql, param);
        }
    }
}
