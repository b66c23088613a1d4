/*
 * Looks up one scheduled job by id in SCHEDULED_JOBS and maps it to a ScheduledJobDbModel.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Jobs.InternalMethods.Models;

namespace Aras.Server.Jobs.ScheduleTable;

internal sealed class GetScheduledJobFromTableHandler(IDatabase _database) 
    : IActionHandler<GetScheduledJobFromTable, ScheduledJobDbModel?>
{
    public ScheduledJobDbModel? Invoke(GetScheduledJobFromTable action)
    {
        const string sql = "SELECT * \r\n\t\t\t\t\t\tFROM [application].[SCHEDULED_JOBS]\r\n\t\t\t\t\t\tWHERE [JOB_ID] = @jobId";
        var parameters = new InnovatorDBCommandParameterCollection
        {
            { "@jobId", InnovatorDataType.String, action.JobId }
        };

        // Eof is true when the SELECT matched no row, so an unknown id gives null.
        var dbState = _database.InnDatabase.ExecuteSelectCommand(sql, parameters);
        // Only the current (first) row is read, and the model's id is taken from the action rather
        // than the row. EXECUTE_ON_DAY and EXECUTE_ON_TIME are read as int.
        return !dbState.Eof
            ? new ScheduledJobDbModel(action.JobId,
                dbState.GetValue<int>("EXECUTE_ON_DAY"),
                dbState.GetValue<int>("EXECUTE_ON_TIME"))
            : null;
    }
}
