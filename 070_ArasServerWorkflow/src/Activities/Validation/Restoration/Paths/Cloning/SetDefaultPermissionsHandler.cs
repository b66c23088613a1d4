/*
 * Overwrites an activity's permission_id with the Activity item type's default id. This is the
 * first half of the pair that RestoreFakedPermissions undoes.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths.Cloning
{
    sealed class SetDefaultPermissionsHandler : IActionHandler<SetDefaultPermissions>
    {
        private readonly IDatabase _db;
        private readonly ICacheItemType _cacheItemType;

        public SetDefaultPermissionsHandler(IDatabase db, ICacheItemType cacheItemType)
        {
            _db = db;
            _cacheItemType = cacheItemType;
        }

        #region Implementation of IHandler<SetDefaultPermissions>

        public void Invoke(SetDefaultPermissions action)
        {
            var fakedPermissionContext = action.FakedPermissionContext;
            // When the stored and default ids already match, no SQL runs. The context must not be
            // null, since it is dereferenced here.
            if (fakedPermissionContext.IsFaked)
            {
                var innovator = _db.InnDatabase;
                var itemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");
                var tableName = innovator.GetTableName(itemType);
                // Unlike the restore, this update does not check the current value and matches on
                // the activity id alone.
                var sql = "UPDATE " + tableName + " SET [permission_id]=@permission_id WHERE [id]=@id";
                var parameters = new InnovatorDBCommandParameterCollection();
                parameters.Add("@permission_id", InnovatorDataType.String, fakedPermissionContext.DefaultPermissionId);
                parameters.Add("@id", InnovatorDataType.String, action.ActivityId);
                innovator.ExecuteSQL(sql, parameters);
            }
        }

        #endregion
    }
}
