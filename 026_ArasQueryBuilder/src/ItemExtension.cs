using System.Collections.Generic;
using Aras.IOM;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Represents <see cref="Item"/> extension methods.
    /// </summary>
    internal static class ItemExtension
    {
        /// <summary>
        /// Enumerates <see cref="Item"/>.
        /// </summary>
        public static IEnumerable<Item> Enumerate(this Item item)
        {
            // Count is read once before looping, so the yielded items follow the count taken at
            // the start.
            var count = item.getItemCount();
            for (int i = 0; i < count; i++)
            {
                // Lazily yields items; nothing is read until the sequence is enumerated.
                yield return item.getItemByIndex(i);
            }
        }
    }
}
