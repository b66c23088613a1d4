/*
 * Deletes every SCHEDULED_JOBS row whose JOB_ID equals the action's id, through the Innovator
 * database wrapper.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed class DeleteRowFromScheduledJobsTableHandler(IDatabase _database)
    : IActionHandler<DeleteRowFromScheduledJobsTable>
{
    public void Invoke(DeleteRowFromScheduledJobsTable action)
    {
        const string sql = "DELETE FROM [application].[SCHEDULED_JOBS]\r\n\t\t\t\t\tWHERE [JOB_ID] = @jobId";

        var sqlParameters = new InnovatorDBCommandParameterCollection
        {
            { "@jobId", InnovatorDataType.String, action.ScheduledJobId }
        };

        // The id goes in as a String parameter rather than being joined into the SQL text, so
        // quotes in it cannot change the statement.
        _database.InnDatabase.ExecuteSQL(sql, sqlParameters);
    }
}
