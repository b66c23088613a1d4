/*
 * Adds one to the reminders_sent count of a single activity assignment, identified by id, with an
 * UPDATE against the resolved ACTIVITY_ASSIGNMENT table.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.Counters;

namespace Aras.Server.Workflow.Reminders.Counters;

internal sealed class IncrementRemindersSentCounterHandler(IDatabase database) : IActionHandler<IncrementRemindersSentCounter>
{
    private readonly IDatabase _database = database;

    public void Invoke(IncrementRemindersSentCounter action)
    {
        InnovatorDatabase db = _database.InnDatabase;

        string tableName = db.GetTableName("ACTIVITY_ASSIGNMENT");

        // The increment is done inside the statement, so the current count never has to be read
        // first; an id that matches no row updates nothing.
        string updateAssignmentSql = @"
UPDATE " + tableName + @"
SET    [reminders_sent] = [reminders_sent] + 1 
WHERE  id = @id ";
        var cmdParams = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Text, action.AssignmentId }
        };

        db.ExecuteSQL(updateAssignmentSql, cmdParams);
    }
}
