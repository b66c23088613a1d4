/*
 * Holds four ids of one query item. Each is set once by the constructor and is read-only
 * afterwards, and nothing checks any of them for null or empty.
 */
namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// A qry_QueryItem row of a family's query definition.
    /// </summary>
    internal class QueryItem
    {
        internal QueryItem(string sourceId, string itemTypeId, string id, string refId)
        {
            SourceId = sourceId;
            ItemTypeId = itemTypeId;
            Id = id;
            RefId = refId;
        }

        internal string SourceId { get; }
        internal string ItemTypeId { get; }
        internal string Id { get; }
        internal string RefId { get; }
    }
}
