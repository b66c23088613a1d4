/*
 * Checks that every intermediate activity of one workflow map has at least one outgoing and one
 * incoming path. A grouped query counts, for each activity linked to the map and marked neither
 * start nor end, the paths leaving it and the paths entering it. The loop then returns false at
 * the first activity with a zero count.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.WorkflowMap.Validation;

internal sealed class CheckEntryExitPathForAllActivitiesHandler(IDatabase database) : IActionHandler<CheckEntryExitPathForAllActivities, bool>
{
    private readonly IDatabase _database = database;

    public bool Invoke(CheckEntryExitPathForAllActivities action)
    {
        string tableActivityTemplate = _database.InnDatabase.GetTableName("ACTIVITY_TEMPLATE");
        string tableWorkflowMapPath = _database.InnDatabase.GetTableName("WORKFLOW_MAP_PATH");
        string tableWorkflowMapActivity = _database.InnDatabase.GetTableName("WORKFLOW_MAP_ACTIVITY");

        // The left outer joins keep activities that have no paths; COUNT skips the resulting null
        // ids, so such an activity gets 0. With both joins applied together, an activity with 2
        // exits and 3 entries gets 6 in each count, which still passes because only a value below
        // 1 fails.
        string selectCommand =
            "SELECT * FROM " +
            "(SELECT [act].[ID]              AS [activity_id], " +
            "[act].[name], " +
            "COUNT([wmp_exit].[id])  AS [exit_path_count], " +
            "COUNT([wmp_entry].[id]) AS [entry_path_count] " +
            $"FROM   {tableActivityTemplate} AS [act] " +
            $"INNER JOIN {tableWorkflowMapActivity} AS [wma] " +
            "ON [act].[id] = [wma].[related_id] " +
            $"LEFT OUTER JOIN {tableWorkflowMapPath} AS [wmp_exit] " +
            "ON [act].[id] = [wmp_exit].[source_id] " +
            $"LEFT OUTER JOIN {tableWorkflowMapPath} AS [wmp_entry] " +
            "ON [act].[id] = [wmp_entry].[related_id] " +
            "WHERE  [wma].[source_id] = @source_id " +
            "AND [act].[is_start] <> @is_start " +
            "AND [act].[is_end] <> @is_end " +
            "GROUP  BY [act].[id], " +
            "[act].[name]) t ";

        // Activities whose is_start or is_end is 1 are left out, so start and end activities are
        // not required to have both kinds of path.
        var queryParams = new InnovatorDBCommandParameterCollection
        {
            { "@source_id", InnovatorDataType.Text, action.WorkflowMapId },
            { "@is_start", InnovatorDataType.Boolean, "1" },
            { "@is_end", InnovatorDataType.Boolean, "1" }
        };

        var resultDataSet = _database.InnDatabase.ExecuteSelectCommand(selectCommand, queryParams);
        // Every row is checked; no rows means the map has no intermediate activities, which
        // counts as valid. Columns 2 and 3 are exit_path_count and entry_path_count.
        while (!resultDataSet.Eof)
        {
            // A zero in either count makes the whole map fail.
            if (Conversions.ToLong(resultDataSet[2]) < 1 || Conversions.ToLong(resultDataSet[3]) < 1)
                return false;
            resultDataSet.MoveNext();
        }
        return true;
    }
}
