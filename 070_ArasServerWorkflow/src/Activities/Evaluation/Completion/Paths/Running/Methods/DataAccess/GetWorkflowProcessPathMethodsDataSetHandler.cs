/*
 * Queries the database for the names of the methods attached to a workflow path, in their sequence
 * order. The methods are either the pre set or the post set. The method type picks the
 * relationship table, and the path id is bound as a command parameter. The raw data set is
 * returned to the caller.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess
{
  internal sealed class GetWorkflowProcessPathMethodsDataSetHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess.GetWorkflowProcessPathMethodsDataSet, IInnovatorDataSet>
  {
    private readonly IInnovatorDatabase _innovatorDatabase;

    /// <summary>
    /// Only the InnDatabase of the injected database is kept, and the query goes through it.
    /// </summary>
    public GetWorkflowProcessPathMethodsDataSetHandler(IDatabase database)
    {
      _innovatorDatabase = database.InnDatabase;
    }

    public IInnovatorDataSet Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess.GetWorkflowProcessPathMethodsDataSet action)
    {
      return Invoke(action.PathId, action.MethodType);
    }
    
    private IInnovatorDataSet Invoke(string pathId, Abstractions.Internal.TypeOfWorkflowMapPathMethod methodType)
    {
      string postOrPre;
      // Maps the method type to the table name suffix, e.g. Pre gives WORKFLOW_PROCESS_PATH_PRE.
      // Any other value throws ArgumentOutOfRangeException before a query is built.
      switch (methodType)
      {
        case Abstractions.Internal.TypeOfWorkflowMapPathMethod.Post:
          postOrPre = "POST";
          break;
        case Abstractions.Internal.TypeOfWorkflowMapPathMethod.Pre:
          postOrPre = "PRE";
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(methodType));
      }

      // Joins the path's relationship rows (SOURCE_ID equal to the path id) to METHOD through
      // RELATED_ID and returns only the method NAME. Rows are ordered by SEQUENCE, and that is the
      // order the methods later run in. Both table names come from GetTableName.
      string strSql =
        $"SELECT [mt].[NAME] AS NAME \r\n"
        + $"FROM   {_innovatorDatabase.GetTableName("WORKFLOW_PROCESS_PATH_" + postOrPre)} AS [pt], \r\n"
        + $"{_innovatorDatabase.GetTableName("METHOD")} AS [mt] \r\n"
        + $"WHERE  [pt].[SOURCE_ID] = @path_id \r\n"
        + "AND [mt].[ID] = [pt].[RELATED_ID] \r\n"
        + "ORDER  BY [pt].[SEQUENCE] ";
      InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
      parameters.Add("@path_id", InnovatorDataType.String, pathId);
     
      return _innovatorDatabase.ExecuteSelectCommand(strSql, parameters);
    }
  }
}
