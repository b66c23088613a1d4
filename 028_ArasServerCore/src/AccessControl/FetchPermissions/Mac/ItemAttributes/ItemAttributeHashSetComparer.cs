/*
 * Compares attribute values in hash-based collections. Two strings are equal when they match
 * ignoring case or when they match ignoring non-spacing marks; any other value falls back to its
 * own Equals. The hash ignores both case and marks, so every pair that Equals accepts gets the
 * same hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes
{
    internal class ItemAttributeHashSetComparer : IEqualityComparer<object>
    {
        private static readonly StringComparer IgnoringNonSpacingCharactersComparer = StringComparer.Create(CultureInfo.InvariantCulture, CompareOptions.IgnoreNonSpace);

        private static readonly StringComparer IgnoringCaseAndNonSpacingCharactersComparer = StringComparer.Create(CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);

        public bool Equals(object x, object y)
        {
            switch (x)
            {
                case null when y == null:
                    return true;
                case string xString when y is string yString:
                    // These are two separate tests: "ABC" and "abc" pass the first, "café" and
                    // "cafe" pass the second, but "Café" and "cafe" pass neither.
                    return string.Equals(xString, yString, StringComparison.InvariantCultureIgnoreCase) || CompareIgnoringNonSpacingCharacters(xString, yString);
                default:
                    return x?.Equals(y) ?? false;
            }
        }

        private static bool CompareIgnoringNonSpacingCharacters(string xString, string yString)
        {
            return IgnoringNonSpacingCharactersComparer.Compare(xString, yString) == 0;
        }

        public int GetHashCode(object obj)
        {
            // Hash ignores both case and non-spacing marks; a non-null object is required, as
            // obj.GetHashCode is called directly.
            return obj is string
                ? IgnoringCaseAndNonSpacingCharactersComparer.GetHashCode(obj)
                : obj.GetHashCode();
        }
    }
}
