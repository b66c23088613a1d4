/*
 * Stores and reads access-control entries in one process-wide memory cache. Each caller key is
 * prefixed through Key, each value is null-checked through Value, and every add takes its expiry
 * policy from CacheItemPolicyCore.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Caching;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal class EnabledCache : IAccessControlCache
    {
        private readonly Key _key;
        private readonly CacheItemPolicyCore _cacheItemPolicy;

        public EnabledCache(
            Key key,
            CacheItemPolicyCore cacheItemPolicy)
        {
            _key = key;
            _cacheItemPolicy = cacheItemPolicy;
        }

        public bool Add([NotNull] string key, [NotNull] object value)
        {
            // Following MemoryCache.Add, this returns false and keeps the existing entry when the
            // prefixed key is already stored.
            return MemoryCacheCore.Add(
                Key(key), 
                Value(value), 
                CacheItemPolicy());
        }

        public object Get([NotNull] string key)
        {
            return MemoryCacheCore.Get(Key(key));
        }

        private static object Value(object value)
        {
            return Cache.Value.Get(value);
        }

        private string Key(string key)
        {
            return _key.Get(key);
        }

        private CacheItemPolicy CacheItemPolicy()
        {
            return _cacheItemPolicy.Get();
        }
    }
}
