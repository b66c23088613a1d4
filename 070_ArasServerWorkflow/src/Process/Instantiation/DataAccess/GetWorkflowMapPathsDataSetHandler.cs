/*
 * Reads the Workflow Map Path rows whose source id is among the given activity template ids,
 * selecting every property the cached item type lists. Unlike the assignment template query, there
 * is no ORDER BY, so row order is whatever the database returns.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Process.Instantiation.DataAccess
{
    internal sealed class GetWorkflowMapPathsDataSetHandler : IActionHandler<GetWorkflowMapPathsDataSet, IInnovatorDataSet>
    {
        private readonly IDatabase _database;
        private readonly ICacheItemType _cacheItemType;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheProperties _cacheProperties;

        public GetWorkflowMapPathsDataSetHandler(
            IDatabase database,
            ICacheItemType cacheItemType,
            IErrorLookup errorLookup,
            ICacheProperties cacheProperties)
        {
            _database = database;
            _cacheItemType = cacheItemType;
            _errorLookup = errorLookup;
            _cacheProperties = cacheProperties;
        }

        public IInnovatorDataSet Invoke(GetWorkflowMapPathsDataSet action)
        {
            var innDatabase = _database.InnDatabase;
            var propertyNames = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map Path").GetPropertyNamesForSelectAll(_cacheProperties);
            
            var activityTemplateIdsCriteria = new ItemCriteria(_errorLookup, "[SOURCE_ID]", action.ActivityTemplateIds);

            // The table name is taken from GetTableName rather than written literally. The WHERE
            // text uses the bracketed column name given to ItemCriteria.
            var sql = " SELECT " + propertyNames + " FROM " + innDatabase.GetTableName("WORKFLOW_MAP_PATH")
                        + " WHERE " + activityTemplateIdsCriteria.SqlClause;

            var sqlParams = new InnovatorDBCommandParameterCollection();
            // Adding the criteria to the collection supplies the values for the placeholders that
            // its SqlClause places in the WHERE text.
            sqlParams.Add(activityTemplateIdsCriteria);

            return innDatabase.ExecuteSelectCommand(sql, sqlParams);
        }
    }
}
