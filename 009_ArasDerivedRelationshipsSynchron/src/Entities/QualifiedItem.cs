/*
 * Identifies a node by the pair of an item id and a query item id, and compares by value. Equality
 * needs the exact same runtime type and both ids to match. The hash is the sum of the two string
 * hashes, so swapped ids give the same hash but still compare unequal. Both ids must be non-empty.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class QualifiedItem
    {
        internal string ItemId { get; }

        internal string QueryItemId { get; }

        internal QualifiedItem(string itemId, string queryItemId)
        {
            // Both checks reject null and empty ids, so Equals and GetHashCode can use the ids
            // without null checks.
            if (string.IsNullOrEmpty(itemId))
            {
                throw new System.ArgumentException("Null or empty", nameof(itemId));
            }

            if (string.IsNullOrEmpty(queryItemId))
            {
                throw new System.ArgumentException("Null or empty", nameof(queryItemId));
            }

            ItemId = itemId;
            QueryItemId = queryItemId;
        }

        public static bool operator ==(QualifiedItem x, QualifiedItem y)
        {
            // Two nulls are equal. A null left side with a non-null right side is false, and a
            // non-null left side defers to Equals.
            return (x is null && y is null) || (x is object && x.Equals(y));
        }

        public static bool operator !=(QualifiedItem x, QualifiedItem y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Compares exact runtime types rather than using "is", so a derived instance never
            // equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var obj2 = (QualifiedItem)obj;
            return obj2.ItemId == ItemId && obj2.QueryItemId == QueryItemId;
        }

        public override int GetHashCode()
        {
            return ItemId.GetHashCode() + QueryItemId.GetHashCode();
        }
    }
}
