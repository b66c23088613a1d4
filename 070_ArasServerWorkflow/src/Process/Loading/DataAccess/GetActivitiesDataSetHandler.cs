/*
 * Runs the SQL query that loads the activities of one workflow process for drawing its diagram. It
 * joins the process-to-activity relationship table to the activity table, keeps only rows for the
 * given process id, and returns the raw data set to whoever dispatched the GetActivitiesDataSet
 * action. The label column is chosen for the session's language, and physical table names are
 * looked up through the connection.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Loading.DataAccess
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetActivitiesDataSetHandler : IActionHandler<GetActivitiesDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _database;
        private readonly II18NHelper _i18NHelper;
        private readonly ISessionI18nProvider _sessionI18NProvider;

        public GetActivitiesDataSetHandler(IDatabase database, II18NHelper i18NHelper, ISessionI18nProvider sessionI18NProvider)
        {
            _database = database;
            _i18NHelper = i18NHelper;
            _sessionI18NProvider = sessionI18NProvider;
        }

        public IInnovatorDataSet Invoke(GetActivitiesDataSet action)
        {
            var conn = _database.InnDatabase;

            // Gets the multilingual column name for the label property under the current session's
            // language. The result is spliced into the SELECT list as a column expression, so it
            // cannot be passed as a parameter.
            string labelPropertyName = _i18NHelper.GetMlPropNm4SqlQuery("label", _sessionI18NProvider.GetSessionI18nContext());
            string activityTableName = conn.GetTableName("ACTIVITY");
            string workflowActivityTableName = conn.GetTableName("WORKFLOW_PROCESS_ACTIVITY");

            // Rows with a non-null cloned_as are skipped. Sorting by x, then y, then active_date
            // gives a fixed order. The aliases aid, msg, pri, a_date and c_date are the column
            // names that readers of this data set must use.
            string sql =
                $@"
SELECT rel.source_id, 
       rel.related_id, 
       act.id               aid, 
       act.state            state, 
       act.x                x, 
       act.y                y, 
       act.icon             icon, 
       act.MESSAGE          msg, 
       act.priority         pri, 
       act.active_date      a_date, 
       act.closed_date      c_date, 
       act.name             name, 
       {labelPropertyName}  label 
FROM   {workflowActivityTableName} rel 
INNER JOIN {activityTableName} act 
ON rel.related_id = act.id 
WHERE  rel.source_id = @id 
AND act.cloned_as IS NULL 
ORDER  BY act.x, act.y, act.active_date ";
           

            var param = new InnovatorDBCommandParameterCollection();

            // Only the process id is bound as a parameter; table and column names cannot be
            // parameters, so they are interpolated above.
            param.Add("@id", InnovatorDataType.Id, action.ProcessId);

            return conn.ExecuteSelectCommand(sql, param);
        }
    }
}
