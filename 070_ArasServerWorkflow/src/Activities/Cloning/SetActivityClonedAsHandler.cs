/*
 * Records the id of the clone on the original Activity row by updating its cloned_as column. This
 * is the column CopyFieldsToClonedActivityHandler checks before it allows another clone.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

namespace Aras.Server.Workflow.Activities.Cloning
{
    internal sealed class SetActivityClonedAsHandler : IActionHandler<SetActivityClonedAs>
    {
        private readonly IDatabase _db;
        private readonly ICacheItemType _cacheItemType;

        public SetActivityClonedAsHandler(IDatabase db, ICacheItemType cacheItemType)
        {
            _db = db;
            _cacheItemType = cacheItemType;
        }

        public void Invoke(SetActivityClonedAs action)
        {
            var innDatabase = _db.InnDatabase;
            var activityItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");
            var tableName = innDatabase.GetTableName(activityItemType);
            // Only the row whose id matches the original activity is updated; its cloned_as is set
            // to the clone's id.
            var query = $@"UPDATE {tableName}
SET    cloned_as = @new_activity_id 
WHERE  id = @id ";

            var commandParameterCollection = new InnovatorDBCommandParameterCollection();
            // Both ids pass through SqlQueryHelper.EscapeString before being bound as parameters.
            commandParameterCollection.Add("@new_activity_id", InnovatorDataType.Item, SqlQueryHelper.EscapeString(action.ClonedActivityId));
            commandParameterCollection.Add("@id", InnovatorDataType.Item, SqlQueryHelper.EscapeString(action.OriginalActivityId));
            // If no row has the given id, the update changes nothing and this code raises no
            // error.
            innDatabase.ExecuteSQL(query, commandParameterCollection);
        }
    }
}
