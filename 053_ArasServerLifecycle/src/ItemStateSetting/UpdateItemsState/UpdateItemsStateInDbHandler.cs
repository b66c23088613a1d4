/*
 * Writes a new lifecycle state onto item rows in the database. It builds one UPDATE over the item
 * type's table that sets the state id and name, the released and not-lockable flags and the
 * modifier fields. It appends a permission column and any versioning columns from the versioning
 * discipline, filters by the id criteria and runs the statement. Afterwards it drops the updated
 * items from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.UpdateItemsState;

namespace Aras.Server.Lifecycle.ItemStateSetting.UpdateItemsState {
    internal sealed class UpdateItemsStateInDbHandler : IActionHandler<UpdateItemsStateInDb> {
        private readonly IErrorLookup _errorLookup;
        private readonly IDatabase _db;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IPermissions _permissions;
        private readonly IVersioningDisciplineFactory _versioningDisciplineFactory;
        private readonly ICache _cache;

        public UpdateItemsStateInDbHandler(
            IErrorLookup errorLookup,
            IDatabase db,
            ILogonUserInfo logonUserInfo,
            IPermissions permissions,
            IVersioningDisciplineFactory versioningDisciplineFactory,
            ICache cache) {
            _errorLookup = errorLookup;
            _db = db;
            _logonUserInfo = logonUserInfo;
            _permissions = permissions;
            _versioningDisciplineFactory = versioningDisciplineFactory;
            _cache = cache;
        }

        public void Invoke(UpdateItemsStateInDb action) {
            ItemTypeInfo itemTypeDef = action.ItemTypeDef;
            IList<string> idlist = action.Idlist;
            LifeCycleStateInfo newLifeCycleState = action.NewLifeCycleState;
            SetItemStateInstructions instructions = action.Instructions;

            string newLifeCycleStateId = newLifeCycleState.Id;
            string itemTypeName = itemTypeDef.Name;

            // The same criteria object produces the WHERE clause appended at the end and seeds the
            // parameter collection below.
            ItemCriteria ic = new ItemCriteria(_errorLookup, "[ID]", idlist);

            string sqlText = $@"UPDATE {itemTypeDef.TableName(_db.InnDatabase)}
SET    current_state = @current_state, 
state = @state, 
is_released = @is_released, 
not_lockable = @not_lockable, 
modified_by_id = @modified_by_id, 
modified_on = @utcNow";
            InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection(ic);
            parameters.Add("@current_state", InnovatorDataType.Id, newLifeCycleStateId);
            parameters.Add("@state", InnovatorDataType.String, newLifeCycleState.Name);
            // Boolean flags are passed as the strings "1" or "0".
            parameters.Add("@is_released", InnovatorDataType.Boolean, newLifeCycleState.SetIsReleased ? "1" : "0");
            parameters.Add("@not_lockable", InnovatorDataType.Boolean, newLifeCycleState.SetNotLockable ? "1" : "0");
            parameters.Add("@modified_by_id", InnovatorDataType.Id, _logonUserInfo.ArasUserId);

            string newPermissionId = newLifeCycleState.StatePermissionId;
            // Only a state that names a permission changes permission_id, and relationship
            // permissions are updated through the permissions service at that point, before the
            // item rows are written.
            if (!string.IsNullOrEmpty(newPermissionId)) {
                sqlText += ", permission_id=@permission_id";
                parameters.Add("@permission_id", InnovatorDataType.Id, newPermissionId);

                _permissions.UpdateRelationshipsPerms(
                    itemTypeDef.Id,
                    idlist.ToArray(),
                    newPermissionId,
                    true,
                    new Dictionary<string, string>());
            }

            // The discipline is chosen by the type's versionable flag and discipline type and
            // receives the shared parameter collection; an empty fragment adds no columns.
            string versioningSql = _versioningDisciplineFactory.Create(itemTypeDef.IsVersionable, itemTypeDef.VersioningDisciplineType).GetSqlToSetVersionPropertiesOnPromote(newLifeCycleState, instructions, _db.InnDatabase, parameters);
            if (!string.IsNullOrEmpty(versioningSql)) {
                sqlText = sqlText + ", " + versioningSql;
            }

            // The WHERE clause goes last, after every optional SET fragment has been appended.
            sqlText = sqlText + " WHERE " + ic.SqlClause;

            // The modification timestamp is taken in UTC just before execution.
            parameters.Add("@utcNow", InnovatorDataType.Date, DateTime.UtcNow);
            _db.InnDatabase.ExecuteSQL(sqlText, parameters);

            // Cached copies are cleared after the write so later reads see the new state.
            _cache.ClearCachedItem(itemTypeName, idlist.ToArray());
        }
    }
}
