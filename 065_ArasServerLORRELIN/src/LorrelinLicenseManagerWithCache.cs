/*
 * Caches license info per database id in a process-wide dictionary in front of another license
 * manager. GetLicenseInfo calls AddOrUpdate: a missing key is fetched from the inner manager, and
 * an existing entry is reused unless it has expired or its license is invalid. ClearCache empties
 * the shared dictionary for every instance.
 */
using System;
using System.Collections.Concurrent;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    /// <summary>
    /// Proxy over <see cref="ILorrelinLicenseManager"/> with cache.
    /// </summary>
    internal sealed class LorrelinLicenseManagerWithCache : ILorrelinLicenseManager, ILorrelinLicenseManagerWithCache
    {
        /// <summary>
        /// Seconds an entry is reused before the inner manager is asked again.
        /// </summary>
        private const int LicenseMaxLifetime = 30;
        /// <summary>
        /// Static, so instances wrapping the same database id share one entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LicenseInfoCacheEntry> CachedLicenses = new ConcurrentDictionary<string, LicenseInfoCacheEntry>();

        private readonly ILorrelinLicenseManager _lorrelinLicenseManager;
        private readonly IDatabase _database;

        public LorrelinLicenseManagerWithCache(ILorrelinLicenseManager lorrelinLicenseManager, IDatabase database)
        {
            _lorrelinLicenseManager = lorrelinLicenseManager;
            _database = database;
        }

        /// <inheritdoc />
        public LorrelinLicenseInfo GetLicenseInfo()
        {
            var id = _database.Id;

            if (string.IsNullOrEmpty(id))
            {
                throw new InvalidOperationException("Key of license cache can't be null");
            }

            // Under contention AddOrUpdate may run these callbacks more than once, so the inner
            // manager can be called concurrently.
            var cacheEntry = CachedLicenses.AddOrUpdate(id, CreateCacheEntry, UpdateCacheEntry);

            return cacheEntry.LicenseInfo;
        }

        /// <inheritdoc />
        void ILorrelinLicenseManagerWithCache.ClearCache()
        {
            ClearCache();
        }

        internal static void ClearCache()
        {
            CachedLicenses.Clear();
        }

        private LicenseInfoCacheEntry CreateCacheEntry(string key)
        {
            return new LicenseInfoCacheEntry(_lorrelinLicenseManager.GetLicenseInfo());
        }

        private LicenseInfoCacheEntry UpdateCacheEntry(string key, LicenseInfoCacheEntry cachedEntry)
        {
            // Invalid licenses are never reused; each call refetches until one is valid.
            if (cachedEntry.IsExpired || !cachedEntry.LicenseInfo.IsValid)
            {
                return CreateCacheEntry(key);
            }

            return cachedEntry;
        }

        private class LicenseInfoCacheEntry
        {
            public LicenseInfoCacheEntry(LorrelinLicenseInfo licenseInfo)
            {
                LicenseInfo = licenseInfo;
                UpdatedDateTime = DateTime.Now;
            }

            public LorrelinLicenseInfo LicenseInfo { get; }
            public DateTime UpdatedDateTime { get; }
            /// <summary>
            /// Entry stamped at t expires after t+30s; a stamp later than now, as after a clock
            /// change, also counts as expired.
            /// </summary>
            public bool IsExpired => DateTime.Now > UpdatedDateTime.AddSeconds(LicenseMaxLifetime) || DateTime.Now < UpdatedDateTime;
        }
    }

}
