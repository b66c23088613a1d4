/*
 * Offers two small helpers: one builds a square jagged array, and one finds the first list
 * position whose element satisfies a predicate.
 */
using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    internal static class ArrayHelper
    {
        /// <summary>
        /// Builds itemCount rows of itemCount default-valued elements each; for example, 3 gives
        /// three rows of three. A zero or negative count returns null, not an empty array.
        /// </summary>
        public static TElementType[][] CreateJaggedArray<TElementType>(int itemCount)
        {
            if (itemCount > 0)
            {
                var result = new TElementType[itemCount][];

                for (var i = 0; i < itemCount; ++i)
                {
                    result[i] = new TElementType[itemCount];
                }

                return result;
            }

            return null;
        }
        /// <summary>
        /// Scans from index zero and stops at the first match, so duplicates resolve to the lowest
        /// index. An empty list or no match returns -1.
        /// </summary>
        public static int FirstIndexOf<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            int index = -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
    }
}
