/*
 * Checks that every path touching a workflow map's activities joins two activities of that same
 * map. The map's activity ids come from WORKFLOW_MAP_ACTIVITY rows whose SOURCE_ID is the map id.
 * The query then looks in WORKFLOW_MAP_PATH for paths that touch at least one of those activities
 * but have an endpoint outside them, and the check returns true only when none exist.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.WorkflowMap.Validation;

namespace Aras.Server.Workflow.WorkflowMap.Validation
{
    internal sealed class CheckAllPathesConnectActivitiesInSameWorkflowHandler : IActionHandler<CheckAllPathesConnectActivitiesInSameWorkflow, bool>
    {
      private readonly IDatabase _database;

      public CheckAllPathesConnectActivitiesInSameWorkflowHandler(IDatabase database)
      {
        _database = database;
      }

      public bool Invoke(CheckAllPathesConnectActivitiesInSameWorkflow action)
      {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;

        string pathesTable = _database.InnDatabase.GetTableName("WORKFLOW_MAP_PATH");
        string activitiesTable = _database.InnDatabase.GetTableName("WORKFLOW_MAP_ACTIVITY");

        // The first group keeps paths with either end in the map, and the second keeps those with
        // either end outside it. A path from map activity A to an activity X of another map passes
        // both, so it is returned and the check fails. A path from A to B, with both in the map,
        // fails the second group and is ignored.
        string getPathesWithSourceAndRelatedActivitiesNotInSameWorkflowQuery = $"SELECT [SOURCE_ID], \r\n" +
                                                                               $"[RELATED_ID] \r\n" +
                                                                               $"FROM   {pathesTable}\r\n" +
                                                                               $"WHERE  ( [SOURCE_ID] IN (SELECT [RELATED_ID] \r\n" +
                                                                               $"FROM   {activitiesTable}\r\n" +
                                                                               "WHERE  [SOURCE_ID] = @id) \r\n" +
                                                                               $"OR [RELATED_ID] IN (SELECT [RELATED_ID] \r\n" +
                                                                               $"FROM   {activitiesTable}\r\n" +
                                                                               "WHERE  [SOURCE_ID] = @id) ) \r\n" +
                                                                               $"AND ( [SOURCE_ID] NOT IN (SELECT [RELATED_ID] \r\n" +
                                                                               $"FROM   {activitiesTable}\r\n" +
                                                                               "WHERE  [SOURCE_ID] = @id) \r\n" +
                                                                               $"OR [RELATED_ID] NOT IN (SELECT [RELATED_ID] \r\n" +
                                                                               $"FROM   {activitiesTable}\r\n" +
                                                                               "WHERE  [SOURCE_ID] = @id) ) ";

        var parameters = new InnovatorDBCommandParameterCollection();

        // All four subqueries share this single @id parameter, bound to the map id.
        parameters.Add("@id", InnovatorDataType.String, action.WorkflowMapId);

        IInnovatorDataSet pathesDataSet =
          innovatorDatabase.ExecuteSelectCommand(getPathesWithSourceAndRelatedActivitiesNotInSameWorkflowQuery, parameters);

        // Eof means no mismatched path was found, so an empty result is the passing case. Paths
        // touching none of the map's activities are never examined.
        return pathesDataSet.Eof;
      }
    }
}
