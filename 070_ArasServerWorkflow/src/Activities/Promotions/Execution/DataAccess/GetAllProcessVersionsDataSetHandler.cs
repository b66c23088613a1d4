/*
 * Handles a mediator action by finding every WORKFLOW row whose RELATED_ID equals the given
 * workflow process id. It returns each row's source_id and source_type as a data set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution.DataAccess;

namespace Aras.Server.Workflow.Activities.Promotions.Execution.DataAccess;

internal sealed class GetAllProcessVersionsDataSetHandler(IDatabase database) : IActionHandler<GetAllProcessVersionsDataSet, IInnovatorDataSet>
{
    private readonly IDatabase _database = database;

    public IInnovatorDataSet Invoke(GetAllProcessVersionsDataSet action)
    {
        var db = _database.InnDatabase;

        // The query has no ORDER BY, so row order is left to the database.
        var selectCommand = $@"
SELECT source_id, 
       source_type 
FROM   {db.GetTableName("WORKFLOW")}
WHERE  [RELATED_ID] = @id";

        var dbCommand = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Id, action.WorkflowProcessId }
        };

        return db.ExecuteSelectCommand(selectCommand, dbCommand);
    }
}
