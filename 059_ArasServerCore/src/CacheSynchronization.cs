/*
 * Runs cache synchronization strategies for one cache segment. Only one run at a time is allowed
 * across the whole process, because the lock object and the in-progress flag are static. Sync
 * first runs the non-threaded strategies on the current database connection, then hands the
 * threaded ones to a background task that opens its own connection. The flag is cleared when that
 * task ends, at once when there are no threaded strategies, or when a synchronous strategy throws.
 */
using Aras.IOME;
using Aras.Server.Core.ConfigSections;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Aras.Server.Core
{
    internal class CacheSynchronization
    {
        private static readonly object SyncRoot = new object();
        private static bool _synchronizationInProcess = false;

        private readonly ItemCache _itemCache;
        private readonly IDatabase _db;
        private readonly CacheSegmentType _cacheSegmentType;
        private readonly IInnovatorServerConfig _serverConfig;
        private readonly ILogger _logger;

        internal List<CacheSynchronizationStrategy> CacheStrategies = new List<CacheSynchronizationStrategy>();

        internal List<CacheSynchronizationStrategy> GetStrategies(bool runInThread)
        {
            // A strategy is selected only if its broker type matches the configured one or is
            // null. A null broker type means the strategy runs under any broker, as with the
            // active-user strategy.
            return CacheStrategies.Where(x => x.CacheSegmentType == _cacheSegmentType
                                           && x.RunInThread == runInThread
                                           && (_serverConfig.GetCacheSettings().InvalidationBrokerType == x.CacheInvalidationBrokerType
                                           || x.CacheInvalidationBrokerType == null)).ToList();
        }

        public CacheSynchronization(ItemCache itemCache, CacheSegmentType cacheSegmentType, IDatabase db, IInnovatorSession innovatorSession, IInnovatorServerConfig serverConfig, ILogger logger)
        {
            _itemCache = itemCache;
            _db = db;
            _cacheSegmentType = cacheSegmentType;
            _serverConfig = serverConfig;
            _logger = logger;

            // Strategies run only when their segment matches this instance's segment, so this
            // Session strategy does nothing for other segments.
            CacheStrategies.Add(new SynchronizeActiveUserInfoStrategy
            {
                ItemCache = itemCache
            });
        }

        private void SyncInNewDbConnection(IEnumerable<CacheSynchronizationStrategy> strategies)
        {
            // Each strategy in turn is given the wrapper's connection, and the wrapper is disposed
            // after the last strategy finishes.
            using (DbConnectionWrapper dbConnectionWrapper = new DbConnectionWrapper(_db))
            {
                foreach (CacheSynchronizationStrategy strategy in strategies)
                {
                    strategy.Connection = dbConnectionWrapper.Connection;
                    strategy.Synchronize();
                }
            }
        }

        internal void Sync()
        {
            if (_itemCache == null)
                return;

            // Unlocked early exit: while a run is active, this call skips synchronization instead
            // of waiting for it.
            if (_synchronizationInProcess)
                return;

            lock (SyncRoot)
            {
                // Check again, if another thread has started synchronization
                if (_synchronizationInProcess)
                    return;

                _synchronizationInProcess = true;
            }

            try
            {
                foreach (CacheSynchronizationStrategy strategy in GetStrategies(false))
                {
                    strategy.Connection = _db.InnDatabase;
                    strategy.Synchronize();
                }

                // Only use new database connection for logging tasks to not wait execution.
                List<CacheSynchronizationStrategy> asyncStrategies = GetStrategies(true);

                if (asyncStrategies.Count > 0) // Don't run in thread if nothing to do
                {
                    // The continuation clears the flag whether the task succeeded or faulted, so a
                    // failing background strategy does not block later runs.
                    Task.Factory.StartNew(() => SyncInNewDbConnection(asyncStrategies),
                        true, _logger, TaskCreationOptions.PreferFairness).ContinueWith(ant => _synchronizationInProcess = false,
                        TaskContinuationOptions.ExecuteSynchronously);
                }
                else
                {
                    _synchronizationInProcess = false;
                }
            }
            catch
            {
                _synchronizationInProcess = false;
                throw;
            }
        }
    }
}
