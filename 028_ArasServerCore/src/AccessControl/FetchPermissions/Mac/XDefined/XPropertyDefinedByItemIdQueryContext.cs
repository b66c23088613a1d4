/*
 * Carries the inputs for the is-X-property-defined query: the item IDs, the condition expressions,
 * and the item type whose table is selected from.
 */
using Aras.QueryBuilder;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XDefined
{
    internal class XPropertyDefinedByItemIdQueryContext
    {
        public XPropertyDefinedByItemIdQueryContext(IEnumerable<string> itemIds, IEnumerable<MethodCallExpression> isXPropertyDefinedMethodCallExpressions, ItemTypeInfo itemType)
        {
            ItemIds = itemIds;
            IsXPropertyDefinedMethodCallExpressions = isXPropertyDefinedMethodCallExpressions;
            ItemType = itemType;
        }

        public IEnumerable<string> ItemIds { get; }

        /// <summary>
        /// Each expression's single constant parameter names the result column.
        /// </summary>
        public IEnumerable<MethodCallExpression> IsXPropertyDefinedMethodCallExpressions { get; }

        public ItemTypeInfo ItemType { get; }
    }
}
