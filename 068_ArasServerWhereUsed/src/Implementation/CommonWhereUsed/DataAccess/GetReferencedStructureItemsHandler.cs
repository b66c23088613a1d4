/*
 * Turns the grouped result of GetItemsWhereItemUsedHandler into display rows. It builds one
 * secured SELECT per referencing item type, joins them with UNION ALL into a single statement and
 * runs it once. Each row is wrapped in a WhereUsedItem and given its item type's name, icon, label
 * and asterisk flag. Item types marked to hide their instances in where-used are left out of the
 * query. An empty array is returned when nothing references the root, when every type was hidden,
 * or when the query returns no rows.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.GetItem.QueryDataInfo;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess.DTO;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess
{
    internal sealed class GetReferencedStructureItemsHandler : IActionHandler<GetReferencedStructureItems, WhereUsedItem[]>
    {
        private readonly IDatabase _database;
        private readonly ICacheItemType _cacheItemType;
        private readonly IQueryDataInfoFactory _queryDataInfoFactory;
        private readonly IErrorLookup _errorLookup;
        private readonly IPermissions _permissions;

        public GetReferencedStructureItemsHandler(
            IDatabase database,
            ICacheItemType cacheItemType,
            IErrorLookup errorLookup,
            IPermissions permissions,
            IQueryDataInfoFactory queryDataInfoFactory)
        {
            _database = database;
            _cacheItemType = cacheItemType;
            _errorLookup = errorLookup;
            _permissions = permissions;
            _queryDataInfoFactory = queryDataInfoFactory;
        }

        public WhereUsedItem[] Invoke(GetReferencedStructureItems action)
        {
            var rootItemTypeInfo = action.RootItemTypeInfo;
            var itemsWhereItemUsed = action.ItemsWhereItemUsedResult.Item1;
            var usedWithAsterics = action.ItemsWhereItemUsedResult.Item2;

            if (itemsWhereItemUsed.Any())
            {
                var sqlToGetDetailsForItems = GetSqlsToGetDetailsForItems(rootItemTypeInfo, itemsWhereItemUsed);
                if (!string.IsNullOrEmpty(sqlToGetDetailsForItems.Sql))
                {
                    var itemsWhereItemUsedDataSet = _database.InnDatabase.ExecuteSelectCommand(sqlToGetDetailsForItems.Sql, sqlToGetDetailsForItems.Parameters);
                    if (!itemsWhereItemUsedDataSet.Eof)
                    {
                        // The array is sized from RowsNumber, and the data set advances once per
                        // index, so row i lands at position i in the query's sort order.
                        var childs = new WhereUsedItem[itemsWhereItemUsedDataSet.RowsNumber];
                        for (var i = 0; i < itemsWhereItemUsedDataSet.RowsNumber; i++)
                        {
                            // The UNION mixes rows from different item types, so each row's type
                            // is resolved from the itemTypeName column, which the query fills from
                            // a bound parameter.
                            var foundItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, itemsWhereItemUsedDataSet.GetValue<string>("itemTypeName"));
                            var child = new WhereUsedItem(itemsWhereItemUsedDataSet);

                            child.ItemTypeName = foundItemTypeInfo.Name;
                            child.Icon = foundItemTypeInfo.OpenIcon;
                            child.ItemTypeLabel = foundItemTypeInfo.Label;

                            // Rebuilds the type id + item id key that was used when the asterisk
                            // set was filled.
                            if (usedWithAsterics.Contains(foundItemTypeInfo.Id + itemsWhereItemUsedDataSet.GetValue<string>("id")))
                                child.ShowAsterics = true;

                            // Non-versionable types get the fixed revision "A" and generation "1"
                            // in place of stored values.
                            if (!foundItemTypeInfo.IsVersionable)
                            {
                                child.MajorRev = "A";
                                child.Generation = "1";
                            }

                            childs[i] = child;
                            itemsWhereItemUsedDataSet.MoveNext();
                        }

                        return childs;
                    }
                }
            }

            return new WhereUsedItem[0];
        }

        private (string Sql, InnovatorDBCommandParameterCollection Parameters) GetSqlsToGetDetailsForItems(
            ItemTypeInfo rootItemTypeInfo,
            Dictionary<string, HashSet<string>> itemsWhereItemUsed)
        {
            var foundedItemTypeInfoSqls = new List<string>();
            // The query data info is created for the root item type, but its parameter collection
            // gathers the parameters of every per-type SELECT, so one collection binds the whole
            // union.
            var queryDataInfo = _queryDataInfoFactory.Create(rootItemTypeInfo, new List<SelectedColumnInfo>());
            var dbCommandParameters = queryDataInfo.DbCommandParameters;
            var i = 0;
            foreach (var item in itemsWhereItemUsed)
            {
                var foundItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, item.Key);
                if (foundItemTypeInfo.HideItemTypeInstancesInWhereUsedAndStructure)
                    continue;

                var criteria = new ItemCriteria(_errorLookup, "[id]", item.Value.ToArray());
                // i counts only the types that are kept, so names stay unique and consecutive: two
                // kept types yield @itemTypeName_0 and @itemTypeName_1 even if a hidden type sat
                // between them.
                var itemTypeParamName = "@itemTypeName_" + i;
                var sqlQuery = $@"SELECT {itemTypeParamName} AS [itemTypeName], 
{string.Join(",\r\n", StructureBrowser.RequiredPropertiesToSelect)}
FROM   {_permissions.GetSecuredFunctionClauseForItemType(null, foundItemTypeInfo, queryDataInfo)} it 
WHERE  {criteria.SqlClause}
";
                dbCommandParameters.Add(criteria);
                dbCommandParameters.Add(itemTypeParamName, InnovatorDataType.String, foundItemTypeInfo.Name);
                i++;
                foundedItemTypeInfoSqls.Add(sqlQuery);
            }
            var sql = string.Empty;
            if (foundedItemTypeInfoSqls.Count > 0)
                sql = string.Join(" UNION ALL \r\n", foundedItemTypeInfoSqls) + " ORDER BY itemTypeName, keyed_name, generation";
            return (sql, dbCommandParameters);
        }
    }
}
