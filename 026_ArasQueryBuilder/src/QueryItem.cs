using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// One node of the query tree: an item type queried under an alias, its condition, the
    /// properties it selects and sorts by, and the references that join it to other query items.
    /// Two query items are equal when their RefIds are, so a clone stands for its original.
    /// </summary>
    public class QueryItem : IEquatable<QueryItem>
    {
        public string Alias { get; set; }

        public string ItemTypeId { get; set; }

        public string RefId { get; set; }

        internal Expression Condition { get; set; }

        internal bool IsFiltering { get; set; }

        public IDictionary<string, QueryItemProperty> AvailableProperties { get; set; } = new Dictionary<string, QueryItemProperty>(StringComparer.OrdinalIgnoreCase);

        public ISet<QueryItemProperty> SelectProperties { get; set; } = new HashSet<QueryItemProperty>();

        public IReadOnlyCollection<string> SelectPropertyNames => new HashSet<string>(SelectProperties.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);

        internal List<SortProperty> SortOrder { get; set; } = new List<SortProperty>();

        internal List<FetchOffsetConfiguration> FetchOffsetConfiguration { get; set; } = new List<FetchOffsetConfiguration>();

        public IList<QueryReference> OutgoingReferences { get; } = new List<QueryReference>();

        public IList<QueryReference> IncomingReferences { get; } = new List<QueryReference>();

        /// <summary>
        /// Shallow copy with its own reference and paging lists, so they can be trimmed without
        /// touching the original; condition, properties and sort order are shared.
        /// </summary>
        internal QueryItem Clone()
        {
            var clone = new QueryItem
            {
                Alias = Alias,
                ItemTypeId = ItemTypeId,
                RefId = RefId,
                Condition = Condition,
                IsFiltering = IsFiltering,
                AvailableProperties = AvailableProperties,
                SelectProperties = SelectProperties,
                SortOrder = SortOrder,
                FetchOffsetConfiguration = FetchOffsetConfiguration?.ToList(),
            };
            foreach (var reference in OutgoingReferences)
            {
                clone.OutgoingReferences.Add(reference);
            }

            foreach (var reference in IncomingReferences)
            {
                clone.IncomingReferences.Add(reference);
            }

            return clone;
        }

        public bool Equals(QueryItem other)
        {
            return other != null && string.Equals(RefId, other.RefId, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as QueryItem);
        }

        public override int GetHashCode()
        {
            return RefId?.GetHashCode(StringComparison.Ordinal) ?? 0;
        }
    }

    /// <summary>
    /// Joins a parent query item to a child one under a condition; the start reference of a query
    /// has no parent.
    /// </summary>
    public class QueryReference
    {
        public string RefId { get; set; }

        public QueryItem ParentQueryItem { get; set; }

        public QueryItem ChildQueryItem { get; set; }

        internal Expression Condition { get; set; }

        internal bool IsFiltering { get; set; }

        internal bool IsReferencingItem { get; set; }
    }

    /// <summary>
    /// One entry of a query item's sort order.
    /// </summary>
    internal class SortProperty
    {
        public QueryItemProperty Property { get; set; }

        public bool Desc { get; set; }
    }
}
