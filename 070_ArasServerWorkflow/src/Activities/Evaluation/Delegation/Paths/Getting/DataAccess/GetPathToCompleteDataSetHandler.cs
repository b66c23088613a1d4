/*
 * Looks up the workflow paths that leave a given activity under a given name. For each path it
 * returns the id, default flag, related id and override flag, ordered by sort_order. The handler
 * returns the raw result set for callers to interpret.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting.DataAccess;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Paths.Getting.DataAccess
{
    internal sealed class GetPathToCompleteDataSetHandler : IActionHandler<GetPathToCompleteDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetPathToCompleteDataSetHandler(IDatabase db)
        {
            _db = db;
        }

        public IInnovatorDataSet Invoke(GetPathToCompleteDataSet action)
        {
            InnovatorDatabase innDb = _db.InnDatabase;

            string pathTable = innDb.GetTableName("WORKFLOW_PROCESS_PATH");
            // The two flag expressions have no alias, so callers must read columns by position:
            // id, is_default, related_id, is_override.
            string innovatorSql = " SELECT [id], "
                + innDb.sqlNull() + "([is_default], @str_0), "
                + "[related_id], "
                + innDb.sqlNull() + "([is_override], @str_0) "
                + " FROM " + pathTable
                + " WHERE [name]=@name AND [source_id]=@id order by sort_order";

            var innovatorParams = new InnovatorDBCommandParameterCollection();
            innovatorParams.Add("@id", InnovatorDataType.String, action.ActivityId);
            innovatorParams.Add("@name", InnovatorDataType.String, action.PathToComplete);
            // A null flag comes back as "0", so callers get a string flag rather than null.
            innovatorParams.Add("@str_0", InnovatorDataType.String, "0");
            return innDb.ExecuteSelectCommand(innovatorSql, innovatorParams);
        }
    }
}
