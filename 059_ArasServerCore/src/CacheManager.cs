/*
 * Keeps one ItemCache per segment and database in MemoryCache.Default, under the name
 * "<segment>_<databaseId>". Each segment request first makes sure a per-segment marker entry
 * exists. Creating the marker initializes that segment's invalidation broker under the application
 * lock, and after unlocking, starts a CacheSynchronization for the segment. Both the segment and
 * the marker are created with a check outside the lock and a second check inside it.
 */
using System;
using System.Runtime.Caching;
using Aras.IOME;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Core
{
    internal class CacheManager : ICacheManager
    {
        /// <summary>
        /// Enum names indexed by integer value, so the array lookup relies on the values running
        /// from 0 upward without gaps.
        /// </summary>
        private static readonly string[] CacheSegmentTypeStringArray = Enum.GetNames(typeof(CacheSegmentType));

        private readonly IInnovatorApplicationState _innovatorApplication;
        private readonly IInnovatorServerConfig _serverConfig;
        private readonly IDatabase _database;
        private readonly IInnovatorSession _innovatorSession;
        private readonly ILogger _logger;
        private readonly ICacheInvalidationBrokerFactory _invalidationBrokerFactory;


        public CacheManager(IInnovatorApplicationState innovatorApplication, IDatabase database,
            IInnovatorSession innovatorSession, IInnovatorServerConfig serverConfig, ILogger<CacheManager> logger,
            ICacheInvalidationBrokerFactory invalidationBrokerFactory)
        {
            _innovatorApplication = innovatorApplication;
            _serverConfig = serverConfig;
            _database = database;
            _innovatorSession = innovatorSession;
            _logger = logger;
            _invalidationBrokerFactory = invalidationBrokerFactory;
        }

        public ItemCache GetCacheSegment(CacheSegmentType cacheSegmentType)
        {
            string cacheSegmentName = EnhanceSegmentName(cacheSegmentType);

            // Runs before the segment lookup, so the broker is initialized before any segment is
            // first handed out.
            this.CheckCacheTrackObject(cacheSegmentType);

            // Fast path without the lock; most calls end here.
            if (MemoryCache.Default[cacheSegmentName] is ItemCache value)
            {
                return value;
            }

            try
            {
                _innovatorApplication.Lock();

                // Read again under the lock because another thread may have added the segment
                // after the first check.
                value = MemoryCache.Default[cacheSegmentName] as ItemCache;

                if (value == null)
                {
                    value = new ItemCache();
                    // A default CacheItemPolicy sets no expiration, so the segment stays until
                    // removed or evicted.
                    MemoryCache.Default.Add(cacheSegmentName, value, new CacheItemPolicy());
                }
            }
            finally
            {
                _innovatorApplication.Unlock();
            }

            return value;
        }

        public ICacheInvalidationBroker GetCacheInvalidationBroker(CacheSegmentType cacheSegmentType)
                
        {
            return _invalidationBrokerFactory.GetOrCreate(cacheSegmentType, this);
        }

        private void StartCacheSynchronization(CacheSegmentType cacheSegmentType)
        {
            // Calls GetCacheSegment, which re-enters CheckCacheTrackObject; the marker already
            // exists by then, so it returns at once.
            var cache = GetCacheSegment(cacheSegmentType);

            var synchronization = new CacheSynchronization(cache, cacheSegmentType, _database, _innovatorSession, _serverConfig, _logger);
            synchronization.Sync();

            _logger.LogInformation("Cache synchronization started for {Segment}", cacheSegmentType);
        }

        internal void CheckCacheTrackObject(CacheSegmentType cacheSegmentType)
        {
            var cacheName = "trackObjectName_" + EnhanceSegmentName(cacheSegmentType);

            // Once the marker exists, the broker and synchronization setup never run again for
            // this segment and database.
            if (MemoryCache.Default[cacheName] != null)
            {
                return;
            }

            var isInitialized = false;

            try
            {
                _innovatorApplication.Lock();

                if (MemoryCache.Default[cacheName] == null)
                {
                    var trackObjectDependencies = new object();


                    var invalidationBroker = GetCacheInvalidationBroker(cacheSegmentType) as CacheInvalidationBrokerBase;

                    // Only brokers derived from CacheInvalidationBrokerBase are accepted; any
                    // other broker throws.
                    if (invalidationBroker == null)
                        throw new InvalidOperationException(My.Resources.Core.CacheManager_CheckCacheTrackObject_CacheInvalidationBroker_must_implement_HttpRuntimeCacheInvalidationBroker_abstract_class);

                    invalidationBroker.EnsureInvalidationInitialized();

                    // The marker is added only after initialization succeeds, so an exception
                    // leaves it absent and the next call tries again.
                    MemoryCache.Default.Add(cacheName, trackObjectDependencies, null);
                    isInitialized = true;
                }
            }
            finally
            {
                _innovatorApplication.Unlock();
            }

            // Synchronization starts after the lock is released and only on the call that created
            // the marker.
            if (isInitialized)
            {
                StartCacheSynchronization(cacheSegmentType);
            }
        }

        private string EnhanceSegmentName(CacheSegmentType cacheSegmentType)
        {
            // For example, segment Item on a database with id D gives "Item_D"; the track marker
            // becomes "trackObjectName_Item_D".
            return CacheSegmentTypeStringArray[(int)cacheSegmentType] + "_" + _database.Id;
        }
    }
}
