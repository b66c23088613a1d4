/*
 * Wraps one static MemoryCache, named after this type's full name, that every caller in the
 * process shares.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Caching;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal static class MemoryCacheCore
    {
        private static readonly MemoryCache Cache = new MemoryCache($@"{typeof(MemoryCacheCore)}");

        public static bool Add([NotNull] string key, [NotNull] object value, CacheItemPolicy cacheItemPolicy)
        {
            return Cache.Add(key, value, cacheItemPolicy);
        }

        public static object Get([NotNull] string key)
        {
            return Cache.Get(key);
        }

        public static long Clear()
        {
            // Trim(100) asks MemoryCache to remove all removable entries and returns how many it
            // removed.
            return Cache.Trim(100);
        }
    }
}
