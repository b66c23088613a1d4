/*
 * Wraps a query definition item and returns one of its qry_QueryItem relationships by ref_id. When
 * nothing matches, it throws an ArgumentException.
 */
using System;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// Looks up the query items (qry_QueryItem relationships) of a query definition item by ref id.
    /// </summary>
    internal class QueryDefinitionInternal
    {
        private readonly Item _queryDefinitionItem;
        private readonly IErrorLookup _errorLookup;

        internal QueryDefinitionInternal(Item queryDefinitionItem, IErrorLookup errorLookup)
        {
            _queryDefinitionItem = queryDefinitionItem;
            _errorLookup = errorLookup;
        }

        internal Item GetQueryItemFromDefinition(string queryItemRefId)
        {
            // ref_id is compared ordinally and case-sensitively; if several items share one, the
            // first in relationship order is used.
            Item queryItem = Utilities.GetItemsList(_queryDefinitionItem.getRelationships("qry_QueryItem"))
                .FirstOrDefault(item => string.Equals(item.getProperty("ref_id"), queryItemRefId, StringComparison.Ordinal));
            if (queryItem == null)
            {
                // The message starts with the localized rb_TGVError text and then names the ref_id
                // that was not found.
                throw new ArgumentException($"{_errorLookup.Lookup("rb_TGVError")} Query item with ref_id '{queryItemRefId}' is not found.");
            }
            return queryItem;
        }
    }
}
