/*
 * Closes an activity assignment with a single SQL update that stamps the current UTC time and the
 * logged-on user and stores the chosen path name and comments.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using System;

namespace Aras.Server.Workflow.Assignments;

internal sealed class CloseActivityAssignmentHandler : IActionHandler<CloseActivityAssignment>
{
  private readonly IDatabase _db;
  private readonly ILogonUserInfo _logonUserInfo;

  public CloseActivityAssignmentHandler(IDatabase db,
    ILogonUserInfo logonUserInfo)
  {
    _db = db;
    _logonUserInfo = logonUserInfo;
  }
  public void Invoke(CloseActivityAssignment action)
  {
    var innDatabase = _db.InnDatabase;
    string tableName = innDatabase.GetTableName("ACTIVITY_ASSIGNMENT");
    // The table name comes from the database mapping of ACTIVITY_ASSIGNMENT. The is_disabled
    // clause, trailing comma included, is added only when DisableAssignment is true; otherwise the
    // stored flag is left as it is.
    string sql = $"UPDATE {tableName}" + @"
SET    [closed_on] = @utcNow, 
       [closed_by] = @closed_by, 
       [path] = @path, 
       " + (action.DisableAssignment ? "[is_disabled] = @is_disabled," : string.Empty) + @"
       [comments] = @comments 
WHERE  [id] = @id ";

    // DateTime.UtcNow is read when the collection is built, so closed_on holds the moment just
    // before the update runs.
    var parameters = new InnovatorDBCommandParameterCollection {
      { "@id", InnovatorDataType.String, action.ActivityAssignment.Id },
      { "@closed_by", InnovatorDataType.String, _logonUserInfo.ArasUserId },
      { "@is_disabled", InnovatorDataType.Boolean, "1" },
      { "@path", InnovatorDataType.Text, action.PathName },
      { "@comments", InnovatorDataType.Text, action.Comments },
      { "@utcNow", InnovatorDataType.Date, DateTime.UtcNow }
    };
    innDatabase.ExecuteSQL(sql, parameters);
  }
}
