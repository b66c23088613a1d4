/*
 * Collects the positions of query result items marked as loops of kind Other and later removes
 * those positions from a result list. Indexes refer to positions in the list given to
 * FilterOutByLoopIndexes. Clear resets them for reuse.
 */
using System;
using System.Collections.Generic;
using Aras.QueryBuilder.Formatters;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder
{
    internal class LoopItemsContainer
    {
        internal LoopItemsContainer(ILoggerFactory loggerFactory)
        {
            this._logger = loggerFactory.CreateLogger<LoopItemsContainer>();
        }
        
        internal void Clear() => this._loopOtherItemIndexes.Clear();

        internal void AppendIndex(int i, LoopKind loopKind)
        {
            // Only LoopKind.Other is tracked; any other kind throws NotSupportedException. A
            // repeated index is stored once.
            if (loopKind == LoopKind.Other)
            {
                if (!this._loopOtherItemIndexes.Contains(i))
                {
                    this._loopOtherItemIndexes.Add(i);
                }
            }
            else
            {
                throw new NotSupportedException(Enum.GetName(typeof(LoopKind), loopKind));
            }
        }
        
        internal List<QueryResultItem> FilterOutByLoopIndexes(List<QueryResultItem> queryResult)
        {
            if (this._loopOtherItemIndexes.Count == 0)
            {
                // With nothing recorded, the same list instance is returned, not a copy.
                return queryResult;
            }
            
            this._logger.LogDebug("Infinite Loop Other Items Count: {Count}", this._loopOtherItemIndexes.Count);

            var filteredQueryResultItems = new List<QueryResultItem>(queryResult.Count - this._loopOtherItemIndexes.Count + 1);
            // For 5 items and indexes {1, 3}, items 0, 2 and 4 are kept in order.
            for (var i = 0; i < queryResult.Count; i++)
            {
                if(!this._loopOtherItemIndexes.Contains(i))
                {
                    filteredQueryResultItems.Add(queryResult[i]);
                }
            }

            return filteredQueryResultItems;
        }

        private readonly HashSet<int> _loopOtherItemIndexes = new();
        private readonly ILogger<LoopItemsContainer> _logger;
    }
}
