using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>Builds the value for a key the cache misses.</summary>
    public delegate T GetCacheableValueForCache<T>(ArrayList key);

    /// <summary>Builds the values for the keys the cache misses, in one call.</summary>
    public delegate IDictionary<ArrayList, T> GetCacheableValuesForCache<T>(List<ArrayList> keys);
}
