using System;
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships
{
    /// <summary>
    /// Cuts a family's query down to the paths that lead from one query item to the items a walk must reach.
    /// </summary>
    internal static class QueryBuilderPath
    {
        /// <summary>
        /// Copies the query item with only the paths, toward successors (outgoing references) or
        /// predecessors (incoming references, turned around), that reach an item the filter keeps.
        /// Null when no such path exists.
        /// </summary>
        internal static QueryItem CreateNewQueryItem(QueryItem queryItem, bool isSuccessors, Func<QueryItem, bool> filter)
        {
            var newQueryItem = CopyWithoutReferences(queryItem);
            return AddPaths(queryItem, newQueryItem, isSuccessors, filter, new HashSet<string> { queryItem.RefId }) ? newQueryItem : null;
        }

        private static bool AddPaths(QueryItem queryItem, QueryItem newQueryItem, bool isSuccessors, Func<QueryItem, bool> filter, HashSet<string> refIdsOnPath)
        {
            bool isAnyPathKept = false;
            foreach (var reference in isSuccessors ? queryItem.OutgoingReferences : queryItem.IncomingReferences)
            {
                var next = isSuccessors ? reference.ChildQueryItem : reference.ParentQueryItem;
                // A recursive query comes back to an item already on the path; the walk stops there.
                if (!refIdsOnPath.Add(next.RefId))
                {
                    continue;
                }

                var newNext = CopyWithoutReferences(next);
                if (filter(next) | AddPaths(next, newNext, isSuccessors, filter, refIdsOnPath))
                {
                    var newReference = new QueryReference
                    {
                        RefId = reference.RefId,
                        ParentQueryItem = newQueryItem,
                        ChildQueryItem = newNext,
                        Condition = reference.Condition,
                        IsFiltering = reference.IsFiltering,
                        // Turned around, the item that held the reference is now on the other side.
                        IsReferencingItem = isSuccessors ? reference.IsReferencingItem : !reference.IsReferencingItem,
                    };
                    newQueryItem.OutgoingReferences.Add(newReference);
                    newNext.IncomingReferences.Add(newReference);
                    isAnyPathKept = true;
                }

                refIdsOnPath.Remove(next.RefId);
            }

            return isAnyPathKept;
        }

        private static QueryItem CopyWithoutReferences(QueryItem queryItem)
        {
            return new QueryItem
            {
                Alias = queryItem.Alias,
                ItemTypeId = queryItem.ItemTypeId,
                RefId = queryItem.RefId,
                Condition = queryItem.Condition,
                IsFiltering = queryItem.IsFiltering,
                AvailableProperties = queryItem.AvailableProperties,
                SelectProperties = queryItem.SelectProperties,
                SortOrder = queryItem.SortOrder,
                FetchOffsetConfiguration = queryItem.FetchOffsetConfiguration,
            };
        }
    }
}
