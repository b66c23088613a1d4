/*
 * Models an aggregate over one named property, tied to a reference-id path. Two instances are
 * equal when their property names and the first entry of their reference-id paths match ordinally.
 * The hash code is built from the same two values.
 */
using Aras.QueryBuilder;

using System;
using System.Collections.Generic;

namespace Aras.QueryBuilder.DataModel
{
    internal class All : Aggregate<All>
    {
        internal readonly string PropertyName;

        internal All(IList<string> queryReferenceId, string propertyName)
            : base(queryReferenceId)
        {
            PropertyName = propertyName;
        }

        public override bool Equals(All obj)
        {

            if (obj is null) 
                return false;

            if (ReferenceEquals(this, obj)) 
                return true;

            if (!string.Equals(PropertyName, obj.PropertyName, StringComparison.Ordinal))
                return false;

            // Only the first path entry is compared, so paths ["a","b"] and ["a","c"] count as
            // equal.
            return string.Equals(RefIdPath?[0], obj.RefIdPath?[0], StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 17 * 23;
                hashCode = hashCode + (PropertyName?.GetHashCode(StringComparison.Ordinal) ?? 0);
                // This mixes the same two values that Equals checks, so equal instances hash
                // alike; a null or empty path contributes 0.
                hashCode = hashCode * 23 + (RefIdPath != null && RefIdPath.Count > 0 ? RefIdPath[0]?.GetHashCode(StringComparison.Ordinal) ?? 0 : 0);
                return hashCode;
            }
        }

        public override bool Equals(object obj) => Equals(obj as All);
    }
}
