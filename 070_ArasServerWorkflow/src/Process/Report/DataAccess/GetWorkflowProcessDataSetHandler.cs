/*
 * Selects the header fields of one workflow process row by id: its dates, state, name, description
 * and creator id. The returned data set is empty when no row has that id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report.DataAccess
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetWorkflowProcessDataSetHandler : IActionHandler<GetWorkflowProcessDataSet, IInnovatorDataSet>
    {
        private readonly IInnovatorDatabase _conn;

        public GetWorkflowProcessDataSetHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public IInnovatorDataSet Invoke(GetWorkflowProcessDataSet action)
        {
            // GetWorkflowProcessHandler reads these columns by name, so renaming one here means
            // changing it there too.
            string sql = " SELECT active_date, closed_date, state, name, description, created_by_id " +
                         " FROM " + _conn.GetTableName("WORKFLOW_PROCESS") +
                         " WHERE id=@id";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, action.ProcessId);

            return _conn.ExecuteSelectCommand(sql, param);
        }
    }
}
