/*
 * Selects the enabled Activity Assignment rows of a given activity, with all property columns of
 * the assignment item type, for CopyActivityAssignmentsHandler to copy.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

namespace Aras.Server.Workflow.Activities.Cloning.DataAccess
{
    internal sealed class GetAssignmentsToCopyDataSetHandler : IActionHandler<GetAssignmentsToCopyDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _db;
        private readonly ICacheProperties _cacheProperties;

        public GetAssignmentsToCopyDataSetHandler(IDatabase db, ICacheProperties cacheProperties)
        {
            _db = db;
            _cacheProperties = cacheProperties;
        }

        public IInnovatorDataSet Invoke(GetAssignmentsToCopyDataSet action)
        {
            var innDatabase = _db.InnDatabase;
            // The table comes from the literal name ACTIVITY_ASSIGNMENT; the passed item type is
            // used only for the column list.
            string tableName = innDatabase.GetTableName("ACTIVITY_ASSIGNMENT");
            string propertyNames = action.ActivityAssignmentItType.GetPropertyNamesForSelectAll(_cacheProperties);

            string query =
                 $@" SELECT {propertyNames} FROM {tableName} WHERE source_id=@id " +
                 $" AND {innDatabase.sqlNull()}(is_disabled,@str_0)=@is_disabled";

            var innDbParams = new InnovatorDBCommandParameterCollection();
            innDbParams.Add("@id", InnovatorDataType.Item, action.ActivityId);
            // Both the comparison value and the null fallback are "0", so enabled and unset rows
            // pass while disabled ones are left out.
            innDbParams.Add("@is_disabled", InnovatorDataType.Boolean, "0");
            innDbParams.Add("@str_0", InnovatorDataType.String, "0");

          return  innDatabase.ExecuteSelectCommand(query, innDbParams);
        }
    }
}
