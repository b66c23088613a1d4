/*
 * Puts an activity's original permission back after it was switched to the default. It acts only
 * when the context says the two ids differ.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths.Cloning;

namespace Aras.Server.Workflow.Activities.Validation.Restoration.Paths.Cloning
{
    sealed class RestoreFakedPermissionsHandler : IActionHandler<RestoreFakedPermissions>
    {
        private readonly IDatabase _db;
        private readonly ICacheItemType _cacheItemType;

        public RestoreFakedPermissionsHandler(IDatabase db, ICacheItemType cacheItemType)
        {
            _db = db;
            _cacheItemType = cacheItemType;
        }

        #region Implementation of IHandler<RestoreFakedPermissions>

        public void Invoke(RestoreFakedPermissions action)
        {
            var fakedPermissionContext = action.FakedPermissionContext;
            // The context is dereferenced without a null check; the faked clone handler only sends
            // it when it is non-null.
            if (fakedPermissionContext.IsFaked)
            {
                var innovator = _db.InnDatabase;
                var itemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");
                var tableName = innovator.GetTableName(itemType);
                // The condition on @permission_id_def applies the update only while the row still
                // holds the default, so a permission changed in between is left alone. With old id
                // "A" and default "D", a row holding "D" goes back to "A", and a row holding
                // anything else is untouched.
                var sql = "UPDATE " + tableName + "\r\nSET    [permission_id] = @permission_id \r\nWHERE  [id] = @id \r\nAND [permission_id] = @permission_id_def ";
                var parameters = new InnovatorDBCommandParameterCollection();
                parameters.Add("@id", InnovatorDataType.String, action.ActivityId);
                parameters.Add("@permission_id", InnovatorDataType.String, fakedPermissionContext.OldActivityPermissionId);
                parameters.Add("@permission_id_def", InnovatorDataType.String, fakedPermissionContext.DefaultPermissionId);
                innovator.ExecuteSQL(sql, parameters);
            }
        }

        #endregion
    }
}
