/*
 * Loads the activity assignments that may still need reminders: open, enabled assignments of
 * Active activities that have an active date, in processes not Cancelled, where reminders_sent
 * does not exceed reminder_count. Four resolved table names and the database's null-substitution
 * function are filled into a format string, and the result set is returned to the caller unread.
 */
using System.Globalization;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.DataAccess;

namespace Aras.Server.Workflow.Reminders.DataAccess;

internal sealed class GetRemindersDataSetHandler(IDatabase database) : IActionHandler<GetRemindersDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetRemindersDataSet action)
    {
        InnovatorDatabase db = _database.InnDatabase;

        string tableName = db.GetTableName("ACTIVITY_ASSIGNMENT");

        // Placeholder {0} receives db.sqlNull(), so null durations, intervals and counts come back
        // as 0; {1} to {4} are the assignment, activity, process-activity and process tables. Rows
        // are ordered by the process's locked_by_id.
        const string assignmentsSql = @"
SELECT a.id                           aid, 
       aa.id                          aaid, 
       wp.id                          wpid, 
       a.active_date, 
       aa.is_overdue, 
       {0}(a.expected_duration, 0) expected_duration, 
       {0}(a.reminder_interval, 0) reminder_interval, 
       {0}(a.reminder_count, 0)    reminder_count, 
       {0}(aa.reminders_sent, 0)   reminders_sent 
FROM   {1} aa 
       INNER JOIN {2} a 
         ON aa.[source_id] = a.[ID] 
       INNER JOIN {3} wpa 
         ON wpa.[related_id] = a.[ID] 
       INNER JOIN {4} wp 
         ON wp.[ID] = wpa.[SOURCE_ID] 
WHERE  aa.[closed_on] IS NULL 
       AND aa.[is_disabled] = @is_disabled 
       AND wp.[state] <> @cancelled_state 
       AND a.[active_date] IS NOT NULL 
       AND a.[state] = @state 
       AND a.reminder_count >= aa.reminders_sent 
       ORDER BY wp.locked_by_id";

        var cmdParams = new InnovatorDBCommandParameterCollection
        {
            { "@is_disabled", InnovatorDataType.Boolean, "0" },
            { "@state", InnovatorDataType.String, "Active" },
            { "@cancelled_state", InnovatorDataType.String, "Cancelled" }
        };

        // InvariantCulture keeps the format step independent of the server's locale.
        return db.ExecuteSelectCommand(string.Format(CultureInfo.InvariantCulture, assignmentsSql, db.sqlNull(), tableName, db.GetTableName("ACTIVITY"), db.GetTableName("WORKFLOW_PROCESS_ACTIVITY"), db.GetTableName("WORKFLOW_PROCESS")), cmdParams);
    }
}
