/*
 * Loads the paths that leave a chosen set of activities within one workflow process. Invoke
 * unpacks the action and hands it to a private query method. That method joins the path table to
 * the process-activity relationship on the path's source activity, limits it to the given process,
 * and adds a criterion over the activity ids built by ItemCriteria. The label column is resolved
 * for the session language, the same way as in the activity query.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Loading.DataAccess
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetTransitionsDataSetHandler : IActionHandler<GetTransitionsDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _database;
        private readonly II18NHelper _i18NHelper;
        private readonly ISessionI18nProvider _sessionI18NProvider;
        private readonly IErrorLookup _errorLookup;


        public GetTransitionsDataSetHandler(IDatabase database, II18NHelper i18NHelper, ISessionI18nProvider sessionI18NProvider, IErrorLookup errorLookup)
        {
            _database = database;
            _i18NHelper = i18NHelper;
            _sessionI18NProvider = sessionI18NProvider;
            _errorLookup = errorLookup;
        }

        public IInnovatorDataSet Invoke(GetTransitionsDataSet action)
        {
            return GetTransitionsDataSet(action.ProcessId, action.ActivityIds);
        }

        private IInnovatorDataSet GetTransitionsDataSet(string pid, string[] activityIds)
        {
            var conn = _database.InnDatabase;

            string labelPropertyName = _i18NHelper.GetMlPropNm4SqlQuery("label", _sessionI18NProvider.GetSessionI18nContext());
            var wpaTable = conn.GetTableName("WORKFLOW_PROCESS_ACTIVITY");
            var pathTable = conn.GetTableName("WORKFLOW_PROCESS_PATH");
            // ItemCriteria builds the SQL fragment that filters wpa.[related_id] by the given
            // activity ids. The same object is added to the parameter collection below, which ties
            // the fragment's values to this command.
            var inClause = new ItemCriteria(_errorLookup, "wpa.[related_id]", activityIds);
            // The verbatim string is broken into lines with explicit CRLF pieces. from_activity
            // and to_activity are aliases for the path's source_id and related_id, and the
            // transition reader looks these aliases up by name.
            string sql =
                $@"SELECT PATH.source_id       from_activity, 
       PATH.related_id      to_activity, 
       PATH.id, 
       PATH.x, 
       PATH.y, 
       PATH.segments, 
       PATH.authentication, 
       PATH.name, 
       {labelPropertyName} label {"\r\n"}FROM   {pathTable} PATH {"\r\n"}       INNER JOIN {wpaTable} wpa {"\r\n"}         ON wpa.related_id = PATH.source_id {"\r\n"}WHERE  wpa.source_id = @pid {"\r\n"}       AND {inClause.SqlClause}{"\r\n"}ORDER  BY x, {"\r\n"}          y ";


            var param = new InnovatorDBCommandParameterCollection();
            param.Add(inClause);
            // @pid binds the process id that the WHERE clause compares with wpa.source_id.
            param.Add("@pid", InnovatorDataType.Id, pid);


            return conn.ExecuteSelectCommand(sql, param);
        }
    }
}
