/*
 * Hooks into the server's get pipeline for one query. The constructor stamps the query with a
 * random GUID attribute, and both callbacks ignore events whose item type or GUID differ. When an
 * external filter is present, QueryBuilt adds a JOIN to the external type's table, selects that
 * table's id under an alias and adds the filter's translated conditions to the WHERE clause.
 * QueryExecuted copies the id and joined id of every row into Result.JoinMap, then throws
 * AbortGetItemException to stop the get. Subclasses can replace AddJoin and the hook that runs
 * after the WHERE condition is added.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class GetItemEventsHandler
    {
        internal const string JoinFkPrefix = "qb$join$fk";
        private const string queryValidationAttributeName = "queryValidationUuid";

        private readonly ServerCoreObjects serverCoreObjects;

        private readonly QueryItem queryItem;
        private readonly string queryValidationAttributeValue;
        private readonly ItemTypeInfo externalItemType;
        private readonly QueryDataInfo externalQueryDataInfo;
        private readonly global::Aras.IOM.Item externalItemFilter;

        private readonly bool _doGetWithoutOrderBy;

        internal JoinInfo Result { get; }

        internal GetItemInternal.QueryBuiltDelegate ItemProxyOnQueryBuilt { get; }
        internal GetItemInternal.QueryExecutedDelegate ItemProxyOnQueryExecuted { get; }

        internal GetItemEventsHandler(Item query, QueryItem queryItem, Item externalItemFilter, QueryDataInfo externalQueryDataInfo, ServerCoreObjects serverCoreObjects, bool doGetWithoutOrderBy)
        {
            this.serverCoreObjects = serverCoreObjects;
            this.queryItem = queryItem;
            Result = new JoinInfo();
            this.externalItemFilter = externalItemFilter;
            this.externalItemType = externalItemFilter is null ? null : serverCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, externalItemFilter.getAttribute("typeId"));
            this.externalQueryDataInfo = externalQueryDataInfo;
            // A new GUID per handler makes the stamp unique to this query, so nested or later gets
            // of the same item type are not touched.
            queryValidationAttributeValue = Guid.NewGuid().ToString();
            query.setAttribute(queryValidationAttributeName, queryValidationAttributeValue);
            ItemProxyOnQueryBuilt = ItemProxyOnQueryBuiltHandler;
            ItemProxyOnQueryExecuted = ItemProxyOnQueryExecutedHandler;
            _doGetWithoutOrderBy = doGetWithoutOrderBy;
        }

        /// <summary>
        /// Joins with ON 1 = 1; the matching predicates reach the query only through the filter
        /// condition that HandleExternalItemFilter adds to WHERE. Returns the alias, which the node
        /// parser and the partition column use.
        /// </summary>
        internal virtual string AddJoin(IDatabase database, Aras.Server.Core.Abstractions.Internal.IPermissions permissions, QueryDataInfo queryDataInfo, Aras.Server.Core.ItemTypeInfo itemType, ITableStatementProvider tableStatementProvider, bool ignorePermissions)
        {
            string fromTableDefinition = tableStatementProvider.GetTableStatement(itemType, queryDataInfo);

            string tableAlias = GenerateTableAlias(queryDataInfo);
            queryDataInfo.AppendFkTable(tableAlias, tableAlias, itemType);

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append(" JOIN ");
            queryBuilder.Append(fromTableDefinition);
            queryBuilder.Append(' ');
            queryBuilder.Append(tableAlias);
            queryBuilder.Append(" ON 1 = 1");
            // The same join text goes both into FromTables and into JoinStatements.
            queryDataInfo.FromTables.Append(queryBuilder);
            queryDataInfo.JoinStatements.Add(queryBuilder.ToString());

            // The external id is selected under an alias such as Part_BOM$id, which QueryExecuted
            // reads back from each row.
            string idPropertyAlias = GetJoinedIdPropertyAlias(itemType);
            PropertyInfo idPropertyInfo = itemType.GetProperty(serverCoreObjects.CacheProperties, "id");
            SelectedColumnInfo selectedColumnInfo = new SelectedColumnInfo(idPropertyInfo);
            idPropertyInfo
                .GetSqlQueryBuilderInstance()
                .PopulateQueryDataInfo(tableAlias, idPropertyAlias, queryDataInfo,
                ignorePermissions, selectedColumnInfo, serverCoreObjects.CacheItemType, serverCoreObjects.CacheProperties, database, null, permissions);
            return tableAlias;
        }

        protected static string GenerateTableAlias(QueryDataInfo queryDataInfo)
        {
            // The alias number is the current FkTables count: with two entries, the alias is
            // qb$join$fk2.
            return JoinFkPrefix + queryDataInfo.FkTables.Count.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetJoinedIdPropertyAlias(Aras.Server.Core.ItemTypeInfo itemType)
        {
            // Spaces are replaced to make a column alias; for example, Part BOM gives Part_BOM$id.
            return itemType.Name.Replace(" ", "_") + "$id";
        }

        private void ItemProxyOnQueryBuiltHandler(GetItemInternal sender, QueryBuiltEventArgs args)
        {
            if (!string.Equals(queryItem.ItemTypeId, args.ItemTypeInfo.Id, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(queryValidationAttributeValue, args.InDom.GetAttribute(queryValidationAttributeName), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            HandleExternalItemFilter(sender, args);
        }

        protected virtual void HandleExternalItemFilterHook(QueryDataInfo queryDataInfo)
        {
        }

        private void HandleExternalItemFilter(GetItemInternal sender, QueryBuiltEventArgs args)
        {
            //There is nothing to do
            if (externalItemFilter is null)
            {
                return;
            }
            
            var itemType =
                serverCoreObjects.CacheItemType.GetItemType(CriteriaType.Id, queryItem.ItemTypeId);

            var queryDataInfo = args.QueryDataInfo;
            // Links the joined query to the outer query's data, and ExternalXProperty wraps the
            // external type's properties when that outer data is present.
            queryDataInfo.ParentQueryDataInfo = externalQueryDataInfo;
            
            string tableAlias = AddJoin(serverCoreObjects.DbInnDatabase, serverCoreObjects.Permissions, queryDataInfo, externalItemType, args.TableStatementProvider, 
                args.IgnorePermissions);
            
            var externalXProperties = serverCoreObjects.XProperties.GetAllowedXProperties(externalItemType.Id);
            if (externalQueryDataInfo != null)
            {
                externalXProperties = externalXProperties.Select(xProp => new ExternalXProperty(xProp as AllowedXProperty)).ToList<PropertyInfo>();
            }

            // Translates the filter item's property nodes into SQL joined by AND, resolving
            // properties of the external type against tableAlias.
            string condition = sender.GetCondition(externalItemFilter?.node, " AND ", queryDataInfo, args.IgnorePermissions, 
                new ExtendedPropertyNodeParser(serverCoreObjects.DbInnDatabase.InnDatabase, itemType, serverCoreObjects.CacheProperties, serverCoreObjects.I18NHelper, 
                    externalItemType, serverCoreObjects.XProperties.GetAllowedXProperties(itemType.Id), externalXProperties, tableAlias), itemType);

            string fetchPartitionProperty = string.Empty;
            string partitionName = externalItemFilter?.getAttribute("fetchPartition");
            if (!string.IsNullOrEmpty(partitionName))
            {
                // For example, alias qb$join$fk0 and partition source_id give
                // qb$join$fk0.source_id; with no partition the value stays empty.
                fetchPartitionProperty = tableAlias + "." + partitionName;
            }

            queryDataInfo.FetchPartitionProperty = fetchPartitionProperty;
            if (_doGetWithoutOrderBy)
            {
                queryDataInfo.OrderBy = null;
            }
            
            queryDataInfo.WhereConditions.Add(condition);
            // Runs last, so an override sees the join, the WHERE condition and the ORDER BY
            // setting already applied.
            HandleExternalItemFilterHook(queryDataInfo);
        }

        private void ItemProxyOnQueryExecutedHandler(GetItemInternal sender, QueryExecutedEventArgs args)
        {
            if (!string.Equals(queryItem.ItemTypeId, args.ItemType.Id, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(queryValidationAttributeValue, args.InDom.GetAttribute(queryValidationAttributeName),
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Cleared first so the map holds only this execution's rows; ParentId is null for
            // every row when there is no external filter.
            Result.JoinMap.Clear();
            var joinedIdPropertyAlias = externalItemFilter is not null ? GetJoinedIdPropertyAlias(externalItemType) : null;

            var dataSet = args.ResultSet;
            while (!dataSet.Eof)
            {
                string itemId = dataSet.GetValue<string>("id");
                string externalForeignKeyValue = joinedIdPropertyAlias is not null ? dataSet.GetValue<string>(joinedIdPropertyAlias) : null;

                Result.JoinMap.Add(new JoinRecord{ItemId = itemId, ParentId = externalForeignKeyValue});
                dataSet.MoveNext();
            }
            
            //There is no need to execute the second query, so we abort  it.
            throw new AbortGetItemException("Hack to improve performance");
        }
    }
}
