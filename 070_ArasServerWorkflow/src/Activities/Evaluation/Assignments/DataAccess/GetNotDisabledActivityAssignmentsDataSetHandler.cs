/*
 * Reads the ACTIVITY_ASSIGNMENT rows of one activity that are not disabled and returns them as a
 * data set, answering the GetNotDisabledActivityAssignmentsDataSet action. Each call builds one
 * parameterized SELECT against the injected database.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments.DataAccess;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Evaluation.Assignments.DataAccess;

internal sealed class GetNotDisabledActivityAssignmentsDataSetHandler : IActionHandler<GetNotDisabledActivityAssignmentsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database;

    public GetNotDisabledActivityAssignmentsDataSetHandler(IDatabase database)
    {
        _database = database;
    }

    public IInnovatorDataSet Invoke(GetNotDisabledActivityAssignmentsDataSet action)
    {
        var innovatorDatabase = _database.InnDatabase;
        // The column list comes from ActivityAssignment.PropertiesToSelect, and the table name is
        // resolved through GetTableName. The filter values are bound as parameters rather than
        // written into the SQL text.
        var query = $"SELECT {string.Join(", \r\n", Aras.Workflow.ActivityAssignment.PropertiesToSelect)}\r\nFROM   {innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT")}\r\nWHERE  [SOURCE_ID] = @id \r\n       AND [is_disabled] = @is_disabled ";
        var parameterCollection = new InnovatorDBCommandParameterCollection();

        parameterCollection.Add("@id", InnovatorDataType.String, action.ActivityId);
        // The flag is bound as a decimal 0, so only rows whose is_disabled equals zero match.
        parameterCollection.Add("@is_disabled", InnovatorDataType.Decimal, "0");

        return innovatorDatabase.ExecuteSelectCommand(query, parameterCollection);
    }
}
