/*
 * Writes one new SCHEDULED_JOBS row from the action's job id, day and time, using a parameterized
 * INSERT.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed class InsertRowToScheduledJobsTableHandler(IDatabase _database)
    : IActionHandler<InsertRowToScheduledJobsTable>
{
    public void Invoke(InsertRowToScheduledJobsTable action)
    {
        const string sql = "INSERT INTO [application].[SCHEDULED_JOBS]\r\n\t\t\t\t([JOB_ID],[EXECUTE_ON_DAY],[EXECUTE_ON_TIME])\r\n\t\t\t\tVALUES (@jobId, @executeOnDay,@executeOnTime)";

        // Each value is bound with an explicit type: the id as String, and day and time as
        // Integer, matching the int fields of the action.
        var sqlParameters = new InnovatorDBCommandParameterCollection
        {
            { "@jobId", InnovatorDataType.String, action.JobId },
            { "@executeOnDay", InnovatorDataType.Integer, action.ExecuteOnDay },
            { "@executeOnTime", InnovatorDataType.Integer, action.ExecuteOnTime }
        };

        _database.InnDatabase.ExecuteSQL(sql, sqlParameters);
    }
}
