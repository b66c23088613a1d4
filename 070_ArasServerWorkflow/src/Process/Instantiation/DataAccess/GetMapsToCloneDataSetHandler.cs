/*
 * Answers a GetMapsToCloneDataSet action with the allowed-workflow rows that link its item type to
 * its workflow map.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

namespace Aras.Server.Workflow.Process.Instantiation.DataAccess
{
    internal sealed class GetMapsToCloneDataSetHandler : IActionHandler<GetMapsToCloneDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _database;

        public GetMapsToCloneDataSetHandler(IDatabase database)
        {
            _database = database;
        }

        public IInnovatorDataSet Invoke(GetMapsToCloneDataSet action)
        {
            var innDb = _database.InnDatabase;
            // Matches links whose source is the item type and whose related item is the map; any
            // number of rows may come back, each giving the link id, its is_default flag and the
            // item type id.
            string query = $@"SELECT aw.id awid, 
aw.is_default, 
it.id itid 
FROM   {innDb.GetTableName("ALLOWED_WORKFLOW")} aw, 
{innDb.GetTableName("ITEMTYPE")} it 
WHERE  aw.source_id = it.id 
AND it.id = @it_id 
AND aw.related_id = @wfm_id ";

            // Ids are bound as parameters; only the table names are interpolated into the SQL
            // text.
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@it_id", InnovatorDataType.Id, action.ItemTypeId);
            parameters.Add("@wfm_id", InnovatorDataType.Id, action.WorkflowMapId);

            var map = innDb.ExecuteSelectCommand(query, parameters);
            return map;
        }

    }
}
