/*
 * Finds every item that points at a given item id through any of a set of candidate properties,
 * grouped by item type set. For each entry of the action's dictionary it appends one SELECT over
 * that type's instance table, chained with UNION ALL. Its WHERE ORs one equality test per property
 * against the shared @id parameter. xProperties also require their defined flag and a join to
 * their storage table. The method is an iterator: it runs the query and yields a batch of (item
 * type set name, item id) pairs whenever the parameter count reaches 1500, then yields the
 * remainder at the end.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints.DTO;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.Server.WhereUsed.Helpers.DataAccess
{
    internal sealed class GetItemsWhereItemUsedHandler : IActionHandler<GetItemsWhereItemUsed, IEnumerable<IList<(string, string)>>>
    {
        private readonly IDatabase _db;
        private readonly ICacheXProperties _cacheXProperties;

        public GetItemsWhereItemUsedHandler(
            IDatabase _db,
            ICacheXProperties _cacheXProperties)
        {
            this._db = _db;
            this._cacheXProperties = _cacheXProperties;
        }

        public IEnumerable<IList<(string, string)>> Invoke(GetItemsWhereItemUsed action)
        {
            Dictionary<string, ItemTypeForUsageCheck> itemTypeSetsToCheck = action.ItemTypesWhereItemCanBeUsed;
            string itemIdToCheck = action.ItemIdToCheck;

            // queryBuilder holds the UNION ALL query for the current batch; whereBuilder is reused
            // for each item type and cleared each time.
            var queryBuilder = new StringBuilder(60000);
            InnovatorDBCommandParameterCollection cmdParms = new InnovatorDBCommandParameterCollection
            {
                { "@id", InnovatorDataType.Id, itemIdToCheck }
            };
            // Counts item types in the current batch. It decides whether a UNION ALL separator is
            // needed and keeps each @itemtype_idN name unique within the batch; it is reset to 0
            // after each flush.
            int itemTypeCounter = 0;
            var whereBuilder = new StringBuilder(60000);

            // A copy of the @id parameter, kept so each new batch's collection can start with it
            // again after cmdParms is replaced.
            var bufferCmdParams = new InnovatorDBCommandParameter(
                "@id",
                cmdParms["@id"].DataType,
                cmdParms["@id"].Value);


            foreach (KeyValuePair<string, ItemTypeForUsageCheck> itemTypeKvp in itemTypeSetsToCheck)
            {
                string itemTypeNameSet = itemTypeKvp.Key;
                ItemTypeForUsageCheck itemType = itemTypeKvp.Value;
                // Tracks the storage tables already joined for this item type, so several
                // xProperties stored in the same table produce only one join.
                HashSet<string> xPropsToStoreAdded = new HashSet<string>();
                List<ItemPropertyForUsageCheck> propsList = itemType.Props;
                bool xInnerJoinAdded = false;
                string itemTypeParamName = $"@itemtype_id{itemTypeCounter}";
                if (itemTypeCounter > 0)
                {
                    queryBuilder.Append("\r\nUNION ALL \r\n");
                }

                string instanceTableName = _db.InnDatabase.GetTableName(itemType.InstanceData);

                // The set name is emitted as a string literal through QuoteValue, so every row
                // from this SELECT carries its dictionary key as name.
                queryBuilder.Append(CultureInfo.InvariantCulture,
                    $"SELECT {instanceTableName}.id, '{_db.InnDatabase.QuoteValue(itemTypeNameSet)}' as name\r\nFROM {instanceTableName}\r\n");

                whereBuilder.Clear();
                whereBuilder.Append("WHERE ");

                // For two plain properties this builds WHERE ([p1] = @id) OR ([p2] = @id); a match
                // on any of them makes the row a user of the item.
                for (int propCnt = 0; propCnt < propsList.Count; propCnt++)
                {
                    string propName = propsList[propCnt].Name;
                    if (propCnt > 0)
                    {
                        whereBuilder.Append(" OR ");
                    }

                    whereBuilder.Append('(');
                    whereBuilder.Append(_db.InnDatabase.QuoteName(propName));
                    whereBuilder.Append(" = @id");

                    // An xProperty only counts when its $IS_DEFINED column is above zero. Its
                    // storage table comes from the xProperty cache, looked up by the property id.
                    if (XProperties.IsXPropertyName(propName))
                    {
                        whereBuilder.Append(" AND ");
                        whereBuilder.Append(_db.InnDatabase.QuoteName(propName + "$IS_DEFINED"));
                        whereBuilder.Append(" > 0");
                        PropertyInfo propInfo = _cacheXProperties.GetXProperties(new[] { propsList[propCnt].Id }).Values.First<PropertyInfo>();
                        if (!xPropsToStoreAdded.Contains(propInfo.StorageTable))
                        {
                            // The join text goes into queryBuilder right after FROM. The WHERE
                            // text is appended only after the property loop, which keeps the joins
                            // ahead of the conditions.
                            string xPropJoin = XProperties.GetXPropertyValuesJoinClause(
                                itemType.InstanceData,
                                itemType.InstanceData + "_" + propInfo.StorageTable,
                                propInfo.StorageTable,
                                null,
                                true,
                                itemTypeParamName,
                                _db.InnDatabase);
                            queryBuilder.AppendWindowsLine(xPropJoin);
                            xPropsToStoreAdded.Add(propInfo.StorageTable);
                            xInnerJoinAdded = true;
                        }
                    }

                    whereBuilder.Append(')');
                }

                queryBuilder.Append(whereBuilder);

                // The @itemtype_idN parameter is bound only when a join used it, so item types
                // without xProperties add no parameter.
                if (xInnerJoinAdded)
                {
                    cmdParms.Add(itemTypeParamName, InnovatorDataType.Id, itemType.ItemTypeId);
                }
                itemTypeCounter++;

                // Once the collection holds 1500 parameters, the batch is flushed: the query runs
                // and its rows are yielded as (name, id) from columns 1 and 0. Builder, parameters
                // and counter are then reset, so the next item type starts a new query without a
                // leading UNION ALL.
                if (cmdParms.Count >= 1500)
                {
                    InnovatorDataSet rs = _db.InnDatabase.ExecuteSelectCommand(queryBuilder.ToString(), cmdParms);
                    var items = new List<(string, string)>();
                    while (!rs.Eof)
                    {
                        items.Add(((string)rs[1], (string)rs[0]));
                        rs.MoveNext();
                    }
                    yield return items;

                    queryBuilder = new StringBuilder();
                    cmdParms = new InnovatorDBCommandParameterCollection() { bufferCmdParams };
                    itemTypeCounter = 0;
                }
            }

            // Runs what remains after the loop. With an empty dictionary nothing is queried or
            // yielded. When the last item type caused a flush the builder is empty, so no extra
            // empty batch is returned.
            if (queryBuilder.Length > 0)
            {
                InnovatorDataSet rs = _db.InnDatabase.ExecuteSelectCommand(queryBuilder.ToString(), cmdParms);
                var items = new List<(string, string)>();
                while (!rs.Eof)
                {
                    items.Add(((string)rs[1], (string)rs[0]));
                    rs.MoveNext();
                }
                yield return items;
            }
        }
    }
}
