/*
 * Reads all the assignment rows of one activity: who closed each one, when, its comments, the path
 * taken and its related id. It returns the raw data set without any ordering.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report.DataAccess
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetActivityAssignmentsDataSetHandler : IActionHandler<GetActivityAssignmentsDataSet, IInnovatorDataSet>
    {
        private readonly IInnovatorDatabase _conn;

        public GetActivityAssignmentsDataSetHandler(IDatabase db)
        {
            _conn = db.InnDatabase;
        }

        public IInnovatorDataSet Invoke(GetActivityAssignmentsDataSet action)
        {
            // There is no ORDER BY, so the assignments come back in whatever order the database
            // returns. related_id comes back as a raw id, not a name.
            string sql = " SELECT closed_by, closed_on, comments, path, related_id " +
                         " FROM " + _conn.GetTableName("ACTIVITY_ASSIGNMENT") +
                         " WHERE source_id = @id";

            var param = new InnovatorDBCommandParameterCollection();

            param.Add("@id", InnovatorDataType.Id, action.ActivityId);

            return _conn.ExecuteSelectCommand(sql, param);
        }
    }
}
