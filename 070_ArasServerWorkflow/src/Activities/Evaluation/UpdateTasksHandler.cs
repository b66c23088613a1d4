using System;
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  internal sealed class UpdateTasksHandler : IActionHandler<UpdateTasks>
  {
    private readonly IDatabase _database;
    private readonly ILogonUserInfo _logonUserInfo;

    public UpdateTasksHandler(IDatabase database, ILogonUserInfo logonUserInfo)
    {
      _database = database;
      _logonUserInfo = logonUserInfo;
    }

    /// <summary>
    /// Tasks whose completed value is neither "1" nor "0" are skipped entirely, so their comments
    /// are not saved either.
    /// </summary>
    public void Invoke(UpdateTasks action)
    {
      var tasks = action.Tasks;
      var innDatabase = _database.InnDatabase;
      if (tasks.Length != 0)
      {
        var tableName = innDatabase.GetTableName("ACTIVITY_TASK_VALUE");
        foreach (var task in tasks)
        {
          if (String.Equals(task.Completed, "1", StringComparison.Ordinal) ||
              String.Equals(task.Completed, "0", StringComparison.Ordinal))
          {
            string updateCommandText;
            var parameters = new InnovatorDBCommandParameterCollection();
            if (String.Equals(task.Completed, "1", StringComparison.Ordinal))
            {
              // The completed_by IS NULL guard keeps the first completer and time: a task already
              // completed by someone else is left untouched, comments included.
              updateCommandText = String.Format(CultureInfo.InvariantCulture,
                "UPDATE {0} SET completed_by=@completed_by, completed_on=@utcNow, comments=@comments " +
                "WHERE task=@task AND source_id=@source_id AND completed_by IS NULL", tableName);
              parameters.Add("@completed_by", InnovatorDataType.String, _logonUserInfo.ArasUserId);
              parameters.Add("@utcNow", InnovatorDataType.Date, DateTime.UtcNow);
            }
            else
            {
              // Clearing completion has no such guard, so "0" resets a task regardless of who
              // completed it.
              updateCommandText = String.Format(CultureInfo.InvariantCulture,
                "UPDATE {0} SET completed_by=NULL, completed_on=NULL, comments=@comments " +
                "WHERE task=@task AND source_id=@source_id", tableName);
            }

            parameters.Add("@comments", InnovatorDataType.Text, task.Comments);
            parameters.Add("@task", InnovatorDataType.String, task.Id);
            // Rows are keyed by the assignment id as source_id, so only task values of this
            // assignment change.
            parameters.Add("@source_id", InnovatorDataType.String, action.AssignmentId);
            innDatabase.ExecuteSQL(updateCommandText, parameters);
          }
        }
      }
    }
  }
}
