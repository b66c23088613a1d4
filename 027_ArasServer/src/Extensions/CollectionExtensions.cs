namespace Aras.Server.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

internal static class CollectionExtensions
{
    internal static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        // A fresh random Guid per element gives a random order; it is evaluated lazily, so each
        // enumeration reshuffles.
        return source.OrderBy(_ => Guid.NewGuid());
    }
}
