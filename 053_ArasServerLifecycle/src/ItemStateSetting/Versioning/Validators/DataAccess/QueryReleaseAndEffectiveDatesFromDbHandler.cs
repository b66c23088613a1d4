/*
 * Reads release and effective dates for the given item ids so they can be checked before a
 * release. It selects id, release date and effective date from the item type's instance table and
 * keeps only rows that have an effective date and are not yet released. It returns the raw data
 * set unchanged.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators.DataAccess;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemStateSetting.Versioning.Validators.DataAccess {
    internal sealed class QueryReleaseAndEffectiveDatesFromDbHandler : IActionHandler<QueryReleaseAndEffectiveDatesFromDb, IInnovatorDataSet> {
        private readonly IDatabase _db;
        private readonly IErrorLookup _errorLookup;

        public QueryReleaseAndEffectiveDatesFromDbHandler(IDatabase db, IErrorLookup errorLookup) {
            _db = db;
            _errorLookup = errorLookup;
        }

        public IInnovatorDataSet Invoke(QueryReleaseAndEffectiveDatesFromDb action) {
            ItemTypeInfo itemTypeDef = action.ItemTypeDef;
            System.Collections.Generic.IList<string> idList = action.IdList;

            ItemCriteria ic = new ItemCriteria(_errorLookup, "[ID]", idList);

            string sqlText = $@"SELECT [ID], 
[RELEASE_DATE], 
[EFFECTIVE_DATE] 
FROM   {_db.InnDatabase.QuoteName(itemTypeDef.InstanceData)}
WHERE  [EFFECTIVE_DATE] IS NOT NULL 
AND {_db.InnDatabase.sqlNull()}([IS_RELEASED], @str_zero) = @is_released 
AND {ic.SqlClause}";
            InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection(ic) {
                { "@is_released", InnovatorDataType.Boolean, "0" },
                { "@str_zero", InnovatorDataType.String, "0" }
            };

            return _db.InnDatabase.ExecuteSelectCommand(sqlText, parameters);
        }
    }
}
