using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  internal sealed class ValidateTasksListHandler : IActionHandler<ValidateTasksList>
  {
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;

    public ValidateTasksListHandler(IDatabase database, IErrorLookup errorLookup)
    {
      _database = database;
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// Checks that every given task id belongs to the activity; an empty list passes without a
    /// query.
    /// </summary>
    public void Invoke(ValidateTasksList action)
    {
      var tasks = action.Tasks;
      var responseDom = action.ResponseDom;
      if (tasks.Length != 0)
      {
        var sql = " SELECT id " +
                  " FROM " + _database.InnDatabase.GetTableName("ACTIVITY_TASK") +
                  " WHERE id IN (";

        var sqlParameters = new InnovatorDBCommandParameterCollection();
        foreach (var task in tasks)
        {
          // AddUnique gives each id its own parameter name, so the IN list stays parameterized for
          // any number of tasks.
          var pName = sqlParameters.AddUnique("taks_id", InnovatorDataType.String, task.Id);
          sql += pName + ",";
        }

        // Drops the trailing comma left by the loop, e.g. "IN (@a,@b," becomes "IN (@a,@b".
        sql = sql.Substring(0, sql.Length - 1);
        sql += ") " +
               "AND source_id=@id";

        sqlParameters.Add("@id", InnovatorDataType.String, action.ActivityId);
        IInnovatorDataSet idset = _database.InnDatabase.ExecuteSelectCommand(sql, sqlParameters);

        if (idset.Eof)
        {
          var errorMessage = _errorLookup.Lookup("EvaluateActivity_FailGetActivityTasks");
          Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
            "Workflow: EvaluateActivity: Specified Tasks are not found for Activity");
          throw new InnovatorServerException(responseDom);
        }

        // A count mismatch means some id is missing or belongs to another activity. Repeating an
        // id in the request also fails, because IN returns each row once: two copies of one id
        // give 1 row against a length of 2.
        if (idset.RowsNumber != tasks.Length)
        {
          var errorMessage = _errorLookup.Lookup("EvaluateActivity_FailGetActivityTasks");
          Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
            "Workflow: EvaluateActivity: Specified Tasks are not found for Activity");
          throw new InnovatorServerException(responseDom);
        }
      }
    }
  }
}
