/*
 * Yields the list's items from index count onward; a negative count starts at 0, and the null
 * check runs only when enumeration begins.
 */
using System.Collections.Generic;

namespace Aras.Server.Configurator
{
  internal static class ReadOnlyListExtensions
  {
    public static IEnumerable<TSource> SkipByIndex<TSource>(this IReadOnlyList<TSource> source, int count)
    {
      if (source == null)
      {
        throw new System.ArgumentNullException(nameof(source));
      }
      if (count < 0)
      {
        count = 0;
      }
      for (var i = count; i < source.Count; i++)
      {
        yield return source[i];
      }
    }
  }
}
