/*
 * Holds the default string comparison for expressions: invariant culture, ignoring case, so "ABC"
 * equals "abc".
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions
{
    internal static class StringComparisonConstants
    {
        internal const StringComparison DefaultStringComparison = StringComparison.InvariantCultureIgnoreCase;
    }
}
