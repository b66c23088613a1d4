/*
 * Compares item type names ordinally, ignoring case, with matching hash codes, so "Part" and
 * "part" are one key; Instance is shared.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Item type names are the same whatever their case.</summary>
    internal sealed class ItemTypeNameComparer : IEqualityComparer<string>
    {
        internal static readonly ItemTypeNameComparer Instance = new ItemTypeNameComparer();

        public bool Equals(string x, string y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);

        public int GetHashCode(string obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
    }
}
