/*
 * Lazily yields each element of the first sequence that the set contains, keeping its order and
 * any repeats; being an iterator, its null checks run only once enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Configurator
{
	internal static class EnumerableExtensions
	{
		public static IEnumerable<TSource> IntersectWithDuplicates<TSource>(this IEnumerable<TSource> first, ISet<TSource> second)
		{
			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			foreach (var item in first)
			{
				if (second.Contains(item))
				{
					yield return item;
				}
			}
		}
	}
}
