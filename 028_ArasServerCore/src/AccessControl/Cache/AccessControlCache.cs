/*
 * Routes cache reads and writes to one of two backends, chosen on each call from the shared
 * settings. When AccessControlCacheSettings holds cache settings, the enabled cache is used.
 * Otherwise the disabled one is used, which stores nothing. The constructor rejects null
 * dependencies before it stores anything.
 */
namespace Aras.Server.Core.AccessControl.Cache
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    internal class AccessControlCache : IAccessControlCache
    {
        private readonly AccessControlCacheSettings _cacheSettings;

        private readonly EnabledCache _enabledCache;
        private readonly DisabledCache _disabledCache;

        public AccessControlCache(
            [NotNull] AccessControlCacheSettings cacheSettings,
            [NotNull] EnabledCache enabledCache,
            [NotNull] DisabledCache disabledCache)
        {
            EnsureParameters(cacheSettings, enabledCache, disabledCache);

            _cacheSettings = cacheSettings;
            _enabledCache = enabledCache;
            _disabledCache = disabledCache;
        }

        /// <summary>
        /// This is evaluated on every call rather than once. Setting or clearing CacheSettings on
        /// the scope's settings object therefore switches backends for later Add and Get calls.
        /// </summary>
        private IAccessControlCache Cache =>
            _cacheSettings.CacheSettings != null ? _enabledCache : (IAccessControlCache)_disabledCache;

        public bool Add([NotNull] string key, [NotNull] object value) => Cache.Add(key, value);

        public object Get([NotNull] string key) => Cache.Get(key);

        /// <summary>
        /// Throws ArgumentNullException naming the first null argument, checking them in parameter
        /// order.
        /// </summary>
        private static void EnsureParameters(
            AccessControlCacheSettings cacheSettings,
            EnabledCache enabledCache,
            DisabledCache disabledCache)
        {
            if (cacheSettings == null)
            {
                throw new ArgumentNullException("cacheSettings");
            }

            if (enabledCache == null)
            {
                throw new ArgumentNullException(nameof(enabledCache));
            }

            if (disabledCache == null)
            {
                throw new ArgumentNullException(nameof(disabledCache));
            }
        }
    }
}
