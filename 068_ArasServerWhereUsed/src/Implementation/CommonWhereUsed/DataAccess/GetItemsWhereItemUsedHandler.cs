/*
 * Runs each where-used SQL statement for one root item and groups the returned rows into
 * referencing item ids per item type id. GetSqlsToFindWhereUsed supplies the statements together
 * with a single parameter collection, and every statement is executed with it, so all of them
 * share @id and the other bound values. Alongside the grouping it records which referencing items
 * were flagged use_asterics. Those are keyed by item type id concatenated with item id, the same
 * key GetReferencedStructureItemsHandler rebuilds when it marks results.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Implementation.CommonWhereUsed.DataAccess;
using Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess
{
    internal sealed class GetItemsWhereItemUsedHandler : IActionHandler<GetItemsWhereItemUsed, (Dictionary<string, HashSet<string>> ItemsWhereItemUsed, HashSet<string> UsedWithAsterics)>
    {
        private readonly IDatabase _database;
        private readonly IActionProcessor _actionProcessor;

        public GetItemsWhereItemUsedHandler(IDatabase _database, IActionProcessor _actionProcessor)
        {
            this._database = _database;
            this._actionProcessor = _actionProcessor;
        }

        public (Dictionary<string, HashSet<string>> ItemsWhereItemUsed, HashSet<string> UsedWithAsterics) Invoke(GetItemsWhereItemUsed action)
        {
            var rootItemTypeInfo = action.ItemTypeInfo;
            var rootItemId = action.ItemId;

            var getSqlsToFindWhereUsedRequest = new GetSqlsToFindWhereUsed(rootItemTypeInfo, rootItemId);
            var (sqls, parameters) = _actionProcessor.Process(getSqlsToFindWhereUsedRequest);

            // The capacity is the statement count and is only a sizing hint; the keys are item
            // type ids, not statements.
            var itemsWhereItemUsed = new Dictionary<string, HashSet<string>>(sqls.Count);
            var usedWithAsterics = new HashSet<string>();

            foreach (var sql in sqls)
            {
                var selectWhereUsedResultDataSet = _database.InnDatabase.ExecuteSelectCommand(sql, parameters);
                while (!selectWhereUsedResultDataSet.Eof)
                {
                    var foundItemId = selectWhereUsedResultDataSet.GetValue<string>("source_id");
                    var foundItemTypeId = selectWhereUsedResultDataSet.GetValue<string>("source_type");
                    // Duplicate rows for one item collapse in the set, so an item that references
                    // the root through several properties appears once under its type.
                    itemsWhereItemUsed.AddValueToHashSet(foundItemTypeId, foundItemId);

                    if (Conversions.ToBoolean(selectWhereUsedResultDataSet["use_asterics", false]))
                        usedWithAsterics.Add(foundItemTypeId + foundItemId);

                    selectWhereUsedResultDataSet.MoveNext();
                }
            }

            return (itemsWhereItemUsed, usedWithAsterics);
        }
    }
}
