/*
 * Names a property by a case-insensitive name plus an optional owning query item, and compares and
 * hashes on those two values.
 */
using System;

namespace Aras.QueryBuilder
{
    public class QueryItemProperty : IEquatable<QueryItemProperty>
    {
        public string Name { get; set; }

        internal QueryItem QueryItem { get; set; }

        public bool Equals(QueryItemProperty other)
        {
            // The owners match when both are null or when QueryItem.Equals accepts the other one.
            return string.Equals(Name, other?.Name, StringComparison.OrdinalIgnoreCase) &&
                   ((QueryItem == null && other != null && other.QueryItem == null) || (QueryItem?.Equals(other?.QueryItem) ?? false));
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance here.
            return !(obj is null) && (ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((QueryItemProperty)obj));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The name is hashed case-insensitively to stay consistent with Equals.
                return ((Name != null ? Name.GetHashCode(StringComparison.OrdinalIgnoreCase) : 0) * 397) ^
                       (QueryItem != null ? QueryItem.GetHashCode() : 0);
            }
        }
    }
}
