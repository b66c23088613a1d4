/*
 * Reads the Activity row with a given id, selecting every property column the activity item type
 * defines, for CopyFieldsToClonedActivityHandler to copy from.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Cloning.DataAccess
{
    internal sealed class GetActivitiyFieldsToCopyDataSetHandler :
        IActionHandler<GetActivitiyFieldsToCopyDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;
        private readonly ICacheProperties _cacheProperties;
        public GetActivitiyFieldsToCopyDataSetHandler(IDatabase db, ICacheProperties cacheProperties)
        {
            _db = db;
            _cacheProperties = cacheProperties;
        }

        public IInnovatorDataSet Invoke(GetActivitiyFieldsToCopyDataSet action)
        {
            var activityItemType = action.ActivityItemType;
            var innDatabase = _db.InnDatabase;
            string tableName = innDatabase.GetTableName(activityItemType);
            // The column list comes from the item type metadata, so properties added to the item
            // type are selected without changing this query.
            string propertyNames = activityItemType.GetPropertyNamesForSelectAll(_cacheProperties);

            // Table and column names are built into the SQL text, while the activity id is bound
            // through the @id parameter.
            var query = $@" SELECT {propertyNames} FROM {tableName} WHERE [ID] = @id ";

            var dataBaseParameterCollection = new InnovatorDBCommandParameterCollection();
            dataBaseParameterCollection.Add("@id", InnovatorDataType.Item,  action.ActivityId);
            
            // The data set is returned as is; no check that a row was found is made here.
            return innDatabase.ExecuteSelectCommand(query, dataBaseParameterCollection);
        }
    }
}
