/*
 * Sets the tracking mode of bound items when a promotion carries a tracking mode setting. The base
 * promote handler is told to use the tracking_mode field, and the override runs one SQL update per
 * bound item type table on rows whose SOURCE_ID is in the id list. One parameter set built from
 * the setting is shared by all the updates.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Constants = Aras.CMF.PublicAPI.CmfMethodConstants;

namespace Aras.CMF.PublicAPI.InternalMethods
{
    internal class CmfTrackingModeHandler : CmfPromoteHandler
    {
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;

        public CmfTrackingModeHandler(ICacheItemType cacheItemType, IDatabase database, IErrorLookup errorLookup, Aras.IOM.IServerConnection serverConnection) : base(cacheItemType, serverConnection)
        {
            _database = database;
            _errorLookup = errorLookup;
        }

        protected override string GetSettingFieldName()
        {
            return Constants.PropertyTrackingMode;
        }

        protected override void OnPromoteToStateWithSetting(string stateSetting, List<string> idlist, Dictionary<string, ItemTypeInfo> boundItemTypes)
        {
            var db = _database.InnDatabase;

            // Example: the setting ForceX gives forceLifeCycle true, @tracking_mode X and 'T', so
            // every matching row becomes X. The setting X gives 'F', so rows whose current mode
            // starts with Hard keep it and the rest become X.
            var forceLifeCycle = stateSetting.StartsWith("Force", StringComparison.OrdinalIgnoreCase);
            var criteria = new ItemCriteria(_errorLookup, "SOURCE_ID", idlist);
            var parameters = new InnovatorDBCommandParameterCollection
            {
                criteria, 
                { "@tracking_mode", InnovatorDataType.String, stateSetting.Replace("Force", string.Empty, StringComparison.InvariantCultureIgnoreCase) }, 
                { "@force_life_cycle_value", InnovatorDataType.String, forceLifeCycle ? "T" : "F" },
            };
            foreach (var tableInfo in boundItemTypes.Values)
            {
                // charindex equal to 1 means the current value starts with Hard; the criteria
                // clause limits the update to rows from idlist.
                db.ExecuteSQL("update innovator." + db.GetTableName(tableInfo) + " set [TRACKING_MODE] = case when @force_life_cycle_value = 'F' and charindex('Hard', [TRACKING_MODE]) = 1 then [TRACKING_MODE] else @tracking_mode end where (" + criteria.SqlClause + ")", parameters);
            }
        }
    }
}
