/*
 * Stops a vote on an activity while this assignment still has work left. Two SQL checks run in
 * order against the activity's tasks and variables, sharing one parameter set. The first check
 * that finds a row throws a general server fault with a looked-up message, so the variable check
 * only runs once every required task is done.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>Refuses the vote while a required task of the activity is not completed or a required variable has no value.</summary>
  internal sealed class CheckAllRequiredTasksAreCompleteAndVariablesHaveValuesHandler(IDatabase database, IErrorLookup errorLookup) : IActionHandler<CheckAllRequiredTasksAreCompleteAndVariablesHaveValues>
  {
    public void Invoke(CheckAllRequiredTasksAreCompleteAndVariablesHaveValues action)
    {
      // Table names come from the database's GetTableName, and all values go in as bound
      // parameters.
      var db = database.InnDatabase;
      var parameters = new InnovatorDBCommandParameterCollection
      {
        { "@activity", InnovatorDataType.Id, action.ActivityId },
        { "@assignment", InnovatorDataType.Id, action.AssignmentId },
        { "@required", InnovatorDataType.Boolean, "1" },
        { "@empty", InnovatorDataType.String, string.Empty }
      };
      // Finds a required task that has no value row for this assignment with a completed_by set; a
      // task with no value row at all also counts as incomplete.
      Check(db, "SELECT t.id FROM " + db.GetTableName("ACTIVITY_TASK") + " t WHERE t.source_id=@activity AND t.is_required=@required AND NOT EXISTS (SELECT 1 FROM "
        + db.GetTableName("ACTIVITY_TASK_VALUE") + " v WHERE v.task=t.id AND v.source_id=@assignment AND v.completed_by IS NOT NULL)", parameters, "EvaluateActivity_RequiredTasksNotComplete");
      // Finds a required variable whose value for this assignment is missing, NULL or "".
      Check(db, "SELECT t.id FROM " + db.GetTableName("ACTIVITY_VARIABLE") + " t WHERE t.source_id=@activity AND t.is_required=@required AND NOT EXISTS (SELECT 1 FROM "
        + db.GetTableName("ACTIVITY_VARIABLE_VALUE") + " v WHERE v.variable=t.id AND v.source_id=@assignment AND v.value IS NOT NULL AND v.value<>@empty)", parameters, "EvaluateActivity_RequiredVariablesHaveNoValue");
    }

    private void Check(IInnovatorDatabase db, string sql, InnovatorDBCommandParameterCollection parameters, string errorName)
    {
      // Only whether a row exists matters; the row's columns are never read.
      using var rs = db.ExecuteSelectCommand(sql, parameters);
      if (!rs.Eof)
      {
        // Builds a fresh response document, so the thrown fault carries only this error.
        var responseDom = BaseXml.CreateNewXMLDocument();
        var errorMessage = errorLookup.Lookup(errorName);
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Workflow: EvaluateActivity: " + errorMessage);
        throw new InnovatorServerException(responseDom);
      }
    }
  }
}
