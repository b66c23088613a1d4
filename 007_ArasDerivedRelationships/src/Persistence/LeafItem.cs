/*
 * Read-only holder for an item id, the id of the query item that found it, and optionally the
 * qualified item the search started from.
 */
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Persistence
{
    internal class LeafItem
    {
        internal readonly string Id;
        internal readonly string QueryItemId;
        internal readonly QualifiedItem StartQualifiedItem;

        internal LeafItem(string id, string queryItemId, QualifiedItem startQualifiedItem = null)
        {
            Id = id;
            QueryItemId = queryItemId;
            StartQualifiedItem = startQualifiedItem;
        }
    }
}
