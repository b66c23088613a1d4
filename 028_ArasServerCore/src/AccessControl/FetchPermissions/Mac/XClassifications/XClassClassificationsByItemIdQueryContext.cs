/*
 * Carries the inputs for the classification query: the item IDs, the is-classified-by expressions,
 * and the item type whose table is queried.
 */
using Aras.QueryBuilder;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XClassifications
{
    internal class XClassClassificationsByItemIdQueryContext
    {
        public XClassClassificationsByItemIdQueryContext(IEnumerable<string> itemIds, IEnumerable<MethodCallExpression> isClassifiedByClassMethodCallExpressions, ItemTypeInfo itemType)
        {
            ItemIds = itemIds;
            IsClassifiedByClassMethodCallExpressions = isClassifiedByClassMethodCallExpressions;
            ItemType = itemType;
        }

        public IEnumerable<string> ItemIds { get; }

        /// <summary>
        /// Each expression's single constant parameter gives the column alias for its result.
        /// </summary>
        public IEnumerable<MethodCallExpression> IsClassifiedByClassMethodCallExpressions { get; }

        public ItemTypeInfo ItemType { get; }
    }
}
