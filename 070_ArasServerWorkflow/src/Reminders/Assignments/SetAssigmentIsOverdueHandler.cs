/*
 * Marks one activity assignment as overdue by setting its IS_OVERDUE flag, resolving the physical
 * table name through the database before building a parameterized UPDATE.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Reminders.Assignments;

namespace Aras.Server.Workflow.Reminders.Assignments;

internal sealed class SetAssigmentIsOverdueHandler(IDatabase database) : IActionHandler<SetAssigmentIsOverdue>
{
    private readonly IDatabase _database = database;

    public void Invoke(SetAssigmentIsOverdue action)
    {
        InnovatorDatabase dbConnection = _database.InnDatabase;

        string tableName = dbConnection.GetTableName("ACTIVITY_ASSIGNMENT");

        string updateActAssCommand = 
            " UPDATE " + tableName + 
            " SET [IS_OVERDUE] = @is_overdue " +
            " WHERE [ID] = @id";

        // The assignment id and the flag are passed as parameters; only the table name is
        // concatenated into the SQL text.
        var updateActAssParams = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Text, action.AssignmentId },
            { "@is_overdue", InnovatorDataType.Boolean, "1" }
        };

        dbConnection.ExecuteSQL(updateActAssCommand, updateActAssParams);
    }
}
