/*
 * Represents an aggregate tied to a property name and to the reference path held by the Aggregate
 * base. Equality and hashing both use only the property name and the first RefIdPath entry,
 * compared ordinally, so equal instances hash alike.
 */
using System;
using System.Collections.Generic;

namespace Aras.QueryBuilder.DataModel
{
    internal class Any : Aggregate<Any>
    {
        internal readonly string PropertyName;

        internal Any(IList<string> queryReferenceId, string propertyName)
            : base(queryReferenceId)
        {
            PropertyName = propertyName;
        }

        public override bool Equals(Any obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Later path entries are ignored, so two instances that differ only after the first
            // entry compare equal.
            return string.Equals(PropertyName, obj.PropertyName, StringComparison.Ordinal) && string.Equals(RefIdPath?[0], obj.RefIdPath?[0], StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            var result = 17;
            unchecked
            {
                result *= 23;
                // Starts at 17*23=391, then (391 + name hash)*23 + first-entry hash; a null name
                // or an empty path adds 0, and unchecked lets the products wrap.
                result = (result + (PropertyName?.GetHashCode(StringComparison.Ordinal) ?? 0)) * 23 + (RefIdPath != null && RefIdPath.Count > 0 ? RefIdPath[0]?.GetHashCode(StringComparison.Ordinal) ?? 0 : 0);
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            // A non-Any argument becomes null here, so the typed overload returns false.
            return Equals(obj as Any);
        }
    }
}
