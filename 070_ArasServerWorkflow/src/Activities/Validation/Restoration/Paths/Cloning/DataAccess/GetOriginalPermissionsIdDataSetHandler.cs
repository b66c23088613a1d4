/*
 * Reads the permission_id stored on one Activity row, looked up by activity id in the Activity
 * item type's table.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths.Cloning.DataAccess
{
    sealed class GetOriginalPermissionsIdDataSetHandler : IActionHandler<GetOriginalPermissionsIdDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;
        private readonly ICacheItemType _cacheItemType;

        public GetOriginalPermissionsIdDataSetHandler(IDatabase db, ICacheItemType cacheItemType)
        {
            _db = db;
            _cacheItemType = cacheItemType;
        }

        public IInnovatorDataSet Invoke(GetOriginalPermissionsIdDataSet action)
        {
            var innovator = _db.InnDatabase;
            var itemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");
            var tableName = innovator.GetTableName(itemType);
            // The activity id is passed as the @id parameter rather than concatenated. Only the
            // table name, taken from the item type cache, is spliced into the text.
            var sql = "SELECT permission_id \r\nFROM   " + tableName + "WHERE  id = @id";
            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@id", InnovatorDataType.String, action.ActivityId);
            var dataSet = innovator.ExecuteSelectCommand(sql, parameters);

            // The data set is returned without checking for rows; GetFakedPermissionContext reads
            // its permission_id column.
            return dataSet;
        }
    }
}
