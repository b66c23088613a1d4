/*
 * Fetches the id, state and name of the activities of one workflow process for the history report.
 * Activities still in the Pending state are left out.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report.DataAccess
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetActivitiesDataSetHandler : IActionHandler<GetActivitiesDataSet, IInnovatorDataSet>
    {
        private readonly IInnovatorDatabase _conn;

        public GetActivitiesDataSetHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public IInnovatorDataSet Invoke(GetActivitiesDataSet action)
        {
            // Sorting by state in descending order groups the rows by state, and within each state
            // the earliest active_date comes first.
            string sql = "SELECT act.id, act.state, act.name " +
                         " FROM " + _conn.GetTableName("ACTIVITY") + " act, " + _conn.GetTableName("WORKFLOW_PROCESS_ACTIVITY") + " link " +
                         " WHERE link.source_id=@id AND act.id=link.related_id" +
                         "    AND act.state<>@state " +
                         " ORDER BY act.state DESC, act.active_date ASC";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, action.ProcessId);
            // The excluded state is passed as a string parameter instead of being written into the
            // SQL text.
            param.Add("@state", InnovatorDataType.String, "Pending");

            return _conn.ExecuteSelectCommand(sql, param);
        }
    }
}
