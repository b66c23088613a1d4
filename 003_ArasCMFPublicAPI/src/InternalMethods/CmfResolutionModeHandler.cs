/*
 * Writes a promoted document's resolution mode onto its bound elements. For each bound item type
 * it updates the RESOLUTION_MODE column of rows whose SOURCE_ID is in the promoted id list. A
 * setting starting with Force overrides every row; a plain setting leaves rows already starting
 * with Hard untouched.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;

namespace Aras.CMF.PublicAPI.InternalMethods
{
    internal class CmfResolutionModeHandler : CmfPromoteHandler
    {
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;

        public CmfResolutionModeHandler(ICacheItemType cacheItemType, IDatabase database, IErrorLookup errorLookup,
            IServerConnection serverConnection)
            : base(cacheItemType, serverConnection)
        {
            _database = database;
            _errorLookup = errorLookup;
        }
        protected override string GetSettingFieldName()
        {
            return "resolution_mode";
        }

        protected override void OnPromoteToStateWithSetting(string stateSetting, List<string> idlist, Dictionary<string, ItemTypeInfo> boundItemTypes)
        {
			var db = _database.InnDatabase;

			// The prefix check ignores case, and the Replace below removes Force in any case, so
			// ForceX yields a forced update to X.
			bool forceLifeCycle = stateSetting.StartsWith("Force", System.StringComparison.OrdinalIgnoreCase);
			var criteria = new ItemCriteria(_errorLookup, "SOURCE_ID", idlist);
            var sqlParams = new InnovatorDBCommandParameterCollection();
            sqlParams.Add(criteria);
            sqlParams.Add("@resolution_mode", InnovatorDataType.String, stateSetting.Replace("Force", string.Empty, System.StringComparison.InvariantCultureIgnoreCase));
            sqlParams.Add("@force_life_cycle_value", InnovatorDataType.Boolean, forceLifeCycle);

            foreach (var typeInfo in boundItemTypes.Values)
            {
                // One UPDATE per bound item table reuses the same parameters. Unless forced, rows
                // whose current value begins with Hard keep it and all other rows get the new
                // value; for example setting X changes Soft to X but keeps HardY.
                db.ExecuteSQL("update innovator." + db.GetTableName(typeInfo) + " set [RESOLUTION_MODE] = case when @force_life_cycle_value = 'F' and charindex('Hard', [RESOLUTION_MODE]) = 1 then [RESOLUTION_MODE] else @resolution_mode end where (" + criteria.SqlClause + ")", sqlParams);
            }
        }
    }
}
