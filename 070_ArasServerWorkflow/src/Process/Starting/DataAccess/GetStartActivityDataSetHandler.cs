/*
 * Answers a GetStartActivityDataSet request by querying the database for the ids of activities
 * marked as start activities and linked to the requested workflow process, and returns the raw
 * data set.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Starting.DataAccess;
using Aras.Mediator;

namespace Aras.Server.Workflow.Process.Starting.DataAccess
{
    internal sealed class GetStartActivityDataSetHandler : IActionHandler<GetStartActivityDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;

        public GetStartActivityDataSetHandler(IDatabase db)
        {
            _db = db;
        }

        public IInnovatorDataSet Invoke(GetStartActivityDataSet action)
        {
            var innDb = _db.InnDatabase;

            // Table names come from the database object; the join keeps only activities whose link
            // row has the process as source.
            var sql = $"SELECT act.id \r\nFROM   {innDb.GetTableName("ACTIVITY")} act \r\nINNER JOIN {innDb.GetTableName("WORKFLOW_PROCESS_ACTIVITY")} wpa \r\nON act.id = wpa.related_id \r\nWHERE  act.is_start = @true \r\nAND wpa.source_id = @id ";

            // Both values are bound as parameters, with the flag given as the string "1" typed
            // Boolean.
            var cmdParams = new InnovatorDBCommandParameterCollection
            {
               {"@id", InnovatorDataType.String, action.ProcessId },
               {"@true", InnovatorDataType.Boolean, "1"}
            };

            return innDb.ExecuteSelectCommand(sql, cmdParams);
        }
    }
}
