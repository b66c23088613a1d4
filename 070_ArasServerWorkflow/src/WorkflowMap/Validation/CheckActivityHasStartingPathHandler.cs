/*
 * Answers whether a workflow map activity has at least one outgoing path by querying
 * WORKFLOW_MAP_PATH for rows whose SOURCE_ID equals the activity id. The query runs through the
 * injected database, and a non-empty result set gives true.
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
    internal sealed class CheckActivityHasStartingPathHandler : IActionHandler<CheckActivityHasStartingPath, bool>
    {
      private readonly IDatabase _database;

      public CheckActivityHasStartingPathHandler(IDatabase database)
      {
        _database = database;
      }

      public bool Invoke(CheckActivityHasStartingPath action)
      {
        InnovatorDatabase innovatorDatabase = _database.InnDatabase;

        string pathTable = innovatorDatabase.GetTableName("WORKFLOW_MAP_PATH");

        // The activity id is bound as the @id parameter rather than concatenated; only the
        // resolved table name is spliced into the text.
        string getPathesQuery = "SELECT [ID] \r\n" +
                                $"FROM   {pathTable}\r\n" +
                                "WHERE  [SOURCE_ID] = @id ";

        var parameters = new InnovatorDBCommandParameterCollection();

        parameters.Add("@id", InnovatorDataType.String, action.StartingActivityId);
        IInnovatorDataSet pathesDataSet = innovatorDatabase.ExecuteSelectCommand(getPathesQuery, parameters);
        // Eof on a fresh result set means no row matched, so the negation is true for one or more
        // paths.
        return !pathesDataSet.Eof;
      }
    }
}
