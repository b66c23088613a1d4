/*
 * Checks that no path of a workflow map that runs between two of that map's activities has a null
 * name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation;

namespace Aras.Server.Workflow.WorkflowMap.Validation;

internal sealed class CheckPathHasNotNullNameHandler(IDatabase database) : IActionHandler<CheckPathHasNotNullName, bool>
{
    private readonly IDatabase _database = database;

    public bool Invoke(CheckPathHasNotNullName action)
    {
        InnovatorDatabase dbConnection = _database.InnDatabase;
        string tableWorkflowMapPath = _database.InnDatabase.GetTableName("WORKFLOW_MAP_PATH");
        string tableWorkflowMapActivity = _database.InnDatabase.GetTableName("WORKFLOW_MAP_ACTIVITY");

        // A path qualifies only when both its source and its related id are activity templates
        // linked to the map through the map-activity rows with the given id. DISTINCT is enough
        // because only whether any row exists matters.
        string selectCommand =
            "SELECT DISTINCT [wmp].[NAME] " +
            $"FROM   {tableWorkflowMapPath} AS [wmp] " +
            "WHERE  ( [wmp].[SOURCE_ID] IN (SELECT [ID] " +
            "FROM   [ACTIVITY_TEMPLATE] " +
            "WHERE  [ID] IN (SELECT [RELATED_ID] " +
            $"FROM   {tableWorkflowMapActivity} " +
            "WHERE  [SOURCE_ID] = @id)) " +
            "AND [wmp].[RELATED_ID] IN (SELECT [ID] " +
            "FROM   [ACTIVITY_TEMPLATE] " +
            "WHERE  [ID]IN (SELECT [RELATED_ID] " +
            $"FROM   {tableWorkflowMapActivity} " +
            "WHERE  [SOURCE_ID] = @id)) " +
            "AND [wmp].[NAME] IS NULL ) ";

        var queryParams = new InnovatorDBCommandParameterCollection
        {
            { "@id", InnovatorDataType.Text, action.WorkflowMapId }
        };

        var resultDataSet = dbConnection.ExecuteSelectCommand(selectCommand, queryParams);

        // Eof on the fresh result means no nameless path was found, so the method returns true; a
        // single nameless path makes it return false.
        return resultDataSet.Eof;
    }
}
