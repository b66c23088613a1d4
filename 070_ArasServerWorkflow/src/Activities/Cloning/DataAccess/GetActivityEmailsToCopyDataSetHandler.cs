/*
 * Selects all property columns of every Activity Email row whose source_id is the given activity
 * id, returning them as the data set CopyAcitvityEmailsHandler walks row by row.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Cloning.DataAccess
{
    internal sealed class GetActivityEmailsToCopyDataSetHandler :
        IActionHandler<GetActivityEmailsToCopyDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;
        private readonly ICacheProperties _cacheProperties;

        public GetActivityEmailsToCopyDataSetHandler(IDatabase db, ICacheProperties cacheProperties)
        {
            _db = db;
            _cacheProperties = cacheProperties;
        }

        public IInnovatorDataSet Invoke(GetActivityEmailsToCopyDataSet action)
        {
            var typeInfo = action.ActivityEmailItemType;
            var innDatabase = _db.InnDatabase;
            InnovatorDBCommandParameterCollection dbParameters = new InnovatorDBCommandParameterCollection();
            // The activity id is bound as the @id parameter instead of being written into the SQL
            // text.
            dbParameters.Add("@id", InnovatorDataType.Item, action.ActivityId);

            // Column list and table name are taken from the passed item type. Filtering on
            // source_id selects the email rows hanging off the original activity, and no order is
            // imposed on them.
            var query = $@"SELECT {typeInfo.GetPropertyNamesForSelectAll(_cacheProperties)}
FROM   {innDatabase.GetTableName(typeInfo)}
WHERE  [source_id] = @id ";

            return innDatabase.ExecuteSelectCommand(query, dbParameters);
        }
    }
}
