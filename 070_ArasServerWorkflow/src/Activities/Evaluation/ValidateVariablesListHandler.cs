using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  internal sealed class ValidateVariablesListHandler : IActionHandler<ValidateVariablesList>
  {
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;

    public ValidateVariablesListHandler(IDatabase database, IErrorLookup errorLookup)
    {
      _database = database;
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// Same check as for tasks, applied to activity variables; an empty list passes without a
    /// query.
    /// </summary>
    public void Invoke(ValidateVariablesList action)
    {
      var variables = action.Variables;
      var responseDom = action.ResponseDom;
      if (variables.Length != 0)
      {
        var sql = " SELECT id " +
                  " FROM " + _database.InnDatabase.GetTableName("ACTIVITY_VARIABLE") +
                  " WHERE id IN (";

        var sqlParameters = new InnovatorDBCommandParameterCollection();
        foreach (var variable in variables)
        {
          // Each variable id gets its own uniquely named parameter rather than being spliced into
          // the SQL text.
          var pName = sqlParameters.AddUnique("variable_id", InnovatorDataType.String, variable.Id);
          sql += pName + ",";
        }

        // Drops the trailing comma left by the loop before the list is closed.
        sql = sql.Substring(0, sql.Length - 1);
        sql += ") " +
               "AND source_id=@id";

        sqlParameters.Add("@id", InnovatorDataType.String, action.ActivityId);
        IInnovatorDataSet idset = _database.InnDatabase.ExecuteSelectCommand(sql, sqlParameters);

        if (idset.Eof)
        {
          var errorMessage = _errorLookup.Lookup("EvaluateActivity_FailGetActivityVariables");
          Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
            "Workflow: EvaluateAtivity: Specified Variables are not found for Activity");
          throw new InnovatorServerException(responseDom);
        }

        // Fails on any id that is not a variable of this activity, and also on duplicate ids,
        // since IN returns each matching row only once.
        if (idset.RowsNumber != variables.Length)
        {
          var errorMessage = _errorLookup.Lookup("EvaluateActivity_FailGetActivityVariables");
          Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
            "Workflow: EvaluateAtivity: Specified Variables are not found for Activity");
          throw new InnovatorServerException(responseDom);
        }
      }
    }
  }
}
