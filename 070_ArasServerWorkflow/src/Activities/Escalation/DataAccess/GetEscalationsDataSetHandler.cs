/*
 * Builds and runs the SQL select that finds assignments due for escalation. Each row joins an
 * open, enabled assignment to its active, not yet escalated activity. It also joins the active,
 * unlocked workflow process that owns that activity. The row returns ids, escalation targets and
 * voting weight, which GetEscalationsHandler turns into EscalationInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation.DataAccess;
using System;

namespace Aras.Server.Workflow.Activities.Escalation.DataAccess
{
  internal sealed class GetEscalationsDataSetHandler : IActionHandler<GetEscalationsDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;
    private readonly ISessionI18nProvider _sessionI18NProvider;

    public GetEscalationsDataSetHandler(
      IDatabase database,
      ISessionI18nProvider sessionI18NProvider)
    {
      _database = database;
      _sessionI18NProvider = sessionI18NProvider;
    }

    public IInnovatorDataSet Invoke(GetEscalationsDataSet action)
    {
      var database = _database.InnDatabase;
      // Table names are resolved through the database object and spliced into the text. Only
      // values go through parameters.
      var activityTableName = database.GetTableName("ACTIVITY");
      var assignmentTableName = database.GetTableName("ACTIVITY_ASSIGNMENT");
      // An activity counts as overdue when the whole days from its active date to now reach
      // expected plus timeout duration. Both dates are converted to the session time zone, and
      // null durations count as zero. For example, active for 3 days with expected 2 and timeout 1
      // qualifies, since 3 >= 3. The last subquery ties the activity to its process through the
      // process-activity link.
      var sqlCommandText = $@"
SELECT [a].[id]             AS [aid], 
       [a].[escalate_to]    AS [ActivityEscalate], 
       [aa].[id]            AS [aaid], 
       [aa].[voting_weight] AS [AssignmentVotingWeight], 
       [aa].[escalate_to]   AS [AssignmentEscalate], 
       [wp].[id]            AS [processId], 
       [wp].[process_owner] AS [processOwner], 
       [wp].[created_by_id] AS [processCreatedById] 
FROM   {assignmentTableName} AS [aa], 
       {activityTableName} AS [a], 
       {database.GetTableName("WORKFLOW_PROCESS")} AS [wp], 
       {database.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} AS [wpa] 
WHERE  [aa].[source_id] = [a].[id] 
       AND [aa].[closed_on] IS NULL 
       AND [a].[is_escalated] = @false 
       AND ( [wpa].[related_id] = [a].[id] 
             AND [wpa].[source_id] = [wp].[id] 
             AND [wp].[state] = @active_state ) 
       AND [a].[active_date] IS NOT NULL 
       AND [a].[state] = @active_state 
       AND [aa].[is_disabled] = @false 
       AND Datediff(DAY, (SELECT VALUE 
                          FROM   [innovator].[ConvertToLocal_Table]([a].[active_date], @TZ_NAME)), (SELECT VALUE 
                                                                                              FROM   [innovator].[ConvertToLocal_Table](@utcNow, @TZ_NAME))) >= Isnull(a.expected_duration, 0) + Isnull(a.timeout_duration, 0) 
       AND [wp].[locked_by_id] IS NULL 
       AND [wp].[id] = (SELECT [source_id] 
                        FROM   {database.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} AS [wpa] 
                        WHERE  [wpa].[related_id] = [a].[id]) ";
      // @false is sent as the boolean 0, and @utcNow is taken once here, so every row is compared
      // against the same instant.
      var parameters = new InnovatorDBCommandParameterCollection
      {
        { "@false", InnovatorDataType.Boolean, "0" },
        { "@tz_name", InnovatorDataType.String, _sessionI18NProvider.GetSessionI18nContext().GetTimeZone() },
        { "@active_state", InnovatorDataType.String, "Active" },
        { "@utcNow", InnovatorDataType.Date, DateTime.UtcNow }
      };
      return database.ExecuteSelectCommand(sqlCommandText, parameters);
    }
  }
}
