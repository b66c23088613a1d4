/*
 * Splits a dotted name into its parts once and compares identifiers by those parts, ordinally and
 * case-sensitively. For example, "A.B" gives ["A", "B"], and "A..B" keeps an empty middle part. A
 * null string converts to a null identifier instead of reaching Split.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// A dotted name such as "MacPolicy.String.Contains"; two identifiers are equal when all their
    /// parts are.
    /// </summary>
    internal sealed class MultiPartIdentifier : IEquatable<MultiPartIdentifier>
    {
        public MultiPartIdentifier(string identifier)
        {
            Parts = identifier.Split('.');
        }

        public IReadOnlyList<string> Parts { get; }

        public static implicit operator MultiPartIdentifier(string identifier) => identifier == null ? null : new MultiPartIdentifier(identifier);

        public static explicit operator string(MultiPartIdentifier identifier) => identifier?.ToString();

        public bool Equals(MultiPartIdentifier other) => other != null && Parts.SequenceEqual(other.Parts, StringComparer.Ordinal);

        public override bool Equals(object obj) => Equals(obj as MultiPartIdentifier);

        /// <summary>
        /// Equal identifiers have equal parts and therefore the same joined string, which keeps the
        /// hash consistent with Equals.
        /// </summary>
        public override int GetHashCode() => ToString().GetHashCode(StringComparison.Ordinal);

        public override string ToString() => string.Join(".", Parts);
    }
}
