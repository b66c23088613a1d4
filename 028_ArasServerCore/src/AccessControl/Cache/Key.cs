/*
 * Builds cache storage keys by prefixing the caller's key with the configured cache id, and
 * rejects null keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Core.AccessControl.Cache
{
    internal class Key
    {
        private readonly AccessControlCacheSettings _cacheSettings;

        public Key([NotNull] AccessControlCacheSettings cacheSettings)
        {
            _cacheSettings = cacheSettings;
        }

        public string Get([NotNull] string key)
        {
            Ensure(key);

            // For cache id A and key k this yields $A$__k.
            return $"${_cacheSettings.CacheSettings.CacheId}$__{key}";
        }

        private static void Ensure(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
        }
    }
}
