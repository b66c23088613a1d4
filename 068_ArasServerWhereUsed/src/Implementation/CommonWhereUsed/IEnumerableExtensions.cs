/*
 * Joins SQL SELECT fragments into one statement, separated by UNION ALL and a line break.
 */
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed
{
    internal static class IEnumerableExtensions
    {
        public static string JoinWithUnionAll(this IEnumerable<string> source) =>
            string.Join(" UNION ALL \r\n", source);
    }
}
