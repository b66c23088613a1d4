/*
 * Represents one analyzer finding as a category, a message and an XML location. Equality compares
 * only the category and the message, so collectors can drop duplicates.
 */
using System;
using System.Globalization;

namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Violation found by an analyzer.
    /// </summary>
    internal sealed class Violation : IEquatable<Violation>
    {
        public Violation(string category, string message)
            : this(category, message, ViolationLocation.None)
        {
        }

        public Violation(string category, string message, ViolationLocation location)
        {
            // Empty strings are rejected as well, with ArgumentNullException.
            if (string.IsNullOrEmpty(category))
            {
                throw new ArgumentNullException("category");
            }

            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            Category = category;
            Message = message;
            // Location must not be null; ViolationLocation.None stands for no location.
            Location = location ?? throw new ArgumentNullException("location");
        }

        public string Category { get; }

        public string Message { get; }

        public ViolationLocation Location { get; }

        /// <summary>
        /// Location is ignored, so the same message found at two nodes counts as one violation.
        /// </summary>
        public bool Equals(Violation other)
        {
            if (other == null)
            {
                return false;
            }

            if (!Category.Equals(other.Category, StringComparison.Ordinal))
            {
                return false;
            }

            if (!Message.Equals(other.Message, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            Violation other = obj as Violation;

            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Case-insensitive hashing stays consistent with ordinal equality: equal strings hash
            // the same, and values that differ only in case just share a bucket.
            return (Category.GetHashCode(StringComparison.InvariantCultureIgnoreCase) * 397)
                ^ Message.GetHashCode(StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            // Example: category WhereAttribute with message x gives [WhereAttribute] x.
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", Category, Message);
        }
    }
}
