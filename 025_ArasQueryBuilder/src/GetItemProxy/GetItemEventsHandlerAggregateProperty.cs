/*
 * Aggregate variant of the events handler. Joins of the query's own item type only register an
 * alias, and joins of other types add nothing. Once the filter condition is built, it stores the
 * SQL query data and throws, so the get stops before running and the caller can reuse the
 * generated query data.
 */
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class GetItemEventsHandlerAggregateProperty : GetItemEventsHandler
    {
        /// <summary>
        /// Stays null when there is no external filter, because the hook runs only from
        /// HandleExternalItemFilter, which returns early in that case.
        /// </summary>
        internal QueryDataInfo LastQueryDataInfo { get; private set; }
        internal GetItemEventsHandlerAggregateProperty(Item query, QueryItem queryItem, Item externalItemFilter, QueryDataInfo externalQueryDataInfo, ServerCoreObjects serverCoreObjects) : base(query, queryItem, externalItemFilter, externalQueryDataInfo, serverCoreObjects, false)
        {
        }

        protected override void HandleExternalItemFilterHook(QueryDataInfo queryDataInfo)
        {
            LastQueryDataInfo = queryDataInfo;
            throw new AggregatePropertyException("A tricky approach to abort Get Item execution and to keep generated query data for further usage.");
        }
        internal override string AddJoin(IDatabase database, Aras.Server.Core.Abstractions.Internal.IPermissions permissions, QueryDataInfo queryDataInfo, ItemTypeInfo itemType, ITableStatementProvider tableStatementProvider, bool ignorePermissions)
        {
            // Same type as the query: registers an alias in FkTables but adds no JOIN text and no
            // id column. Any other type returns the type's InstanceData, which the caller then
            // uses as the table alias.
            if (string.Equals(queryDataInfo.ItemType.Id, itemType.Id, System.StringComparison.OrdinalIgnoreCase))
            {
                string tableAlias = GenerateTableAlias(queryDataInfo);
                queryDataInfo.AppendFkTable(tableAlias, tableAlias, itemType);
                return tableAlias;
            }
            return itemType.InstanceData;
        }
    }
}
