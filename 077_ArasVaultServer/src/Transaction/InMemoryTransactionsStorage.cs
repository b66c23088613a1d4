/*
 * Keeps vault transactions in a process-local IMemoryCache under two keys each: the transaction id
 * holds the VaultTransaction, and the id plus "-fileUploadStates" holds a concurrent dictionary of
 * per-file states keyed by file id. WriteTransaction must run before any file state is written,
 * since it creates that dictionary. Both entries share one options object, which means they are
 * never evicted for memory pressure but are dropped after a sliding period without access, each on
 * its own clock.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Aras.Vault.Server.Transaction
{
    internal class InMemoryTransactionsStorage : IVaultTransactionsStorage
    {
        private readonly TimeSpan DefaultSlidingExpiration = TimeSpan.FromHours(24);
        private readonly IMemoryCache _cache;
        private readonly MemoryCacheEntryOptions _memoryCacheEntryOptions;
        private readonly IConfiguration _config;
        private readonly ILogger _logger;

        private const string InMemoryTransactionStorageSlidingExpiration = "InMemoryTransactionStorageSlidingExpiration";

        public InMemoryTransactionsStorage(IMemoryCache cache, IConfiguration config, ILoggerFactory loggerFactory)
        {
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _config = config ?? throw new ArgumentNullException(nameof(config));

            _logger = loggerFactory.CreateLogger(typeof(InMemoryTransactionsStorage));

            TimeSpan slidingExpiration;
            // The setting is read as whole milliseconds, so "60000" gives one minute; a missing or
            // non-integer value falls back to 24 hours.
            if (int.TryParse(_config[InMemoryTransactionStorageSlidingExpiration], out var iSlidingExpiration))
            {
                slidingExpiration = TimeSpan.FromMilliseconds(iSlidingExpiration);
            }
            else
            {
                slidingExpiration = DefaultSlidingExpiration;
            }

            _logger?.LogInformation($"TransactionStorage SlidingExpiration: {{0}}", slidingExpiration);

            _memoryCacheEntryOptions = new MemoryCacheEntryOptions();
            //in-memory Vault cache items are not evicted when cache is low on memory
            _memoryCacheEntryOptions.Priority = CacheItemPriority.NeverRemove;
            _memoryCacheEntryOptions.SlidingExpiration = slidingExpiration;
        }

        public VaultTransaction ReadTransaction(string transactionId)
        {
            return _cache.Get<VaultTransaction>(transactionId);
        }

        public void WriteTransaction(VaultTransaction transaction)
        {
            // Writing again with the same id replaces the transaction and also, through the next
            // statement, discards every file state already recorded for it.
            _cache.Set(transaction.Id, transaction, _memoryCacheEntryOptions);

            // Recreate an empty container for file states since a transaction is created at the beginning of a request
            _cache.Set(GetFileUploadStatesKey(transaction.Id), new ConcurrentDictionary<string, VaultTransactionFileUploadState>(), 
                _memoryCacheEntryOptions);
        }

        public void DeleteTransaction(string transactionId)
        {
            _cache.Remove(transactionId);
            _cache.Remove(GetFileUploadStatesKey(transactionId));
        }

        public VaultTransactionFileUploadState ReadTransactionFileUploadState(string transactionId, string fileId)
        {
            var fileUploadStates =
                (ConcurrentDictionary<string, VaultTransactionFileUploadState>)_cache.Get(GetFileUploadStatesKey(transactionId));
            VaultTransactionFileUploadState state = null;

            // A missing or expired dictionary gives null here, and the method then returns null,
            // just as it does for an unknown file id.
            fileUploadStates?.TryGetValue(fileId, out state);
            return state;
        }

        public IReadOnlyDictionary<string, VaultTransactionFileUploadState> ReadAllTransactionFileUploadStates(string transactionId)
        {
            // Returns the live cached dictionary itself, so later writes show through it; an
            // absent entry yields an empty immutable dictionary.
            return (IReadOnlyDictionary<string, VaultTransactionFileUploadState>)_cache.Get(GetFileUploadStatesKey(transactionId)) ??
                ImmutableDictionary<string, VaultTransactionFileUploadState>.Empty;
        }

        public void WriteTransactionFileUploadState(VaultTransactionFileUploadState state)
        {
            // If the dictionary entry is absent, because WriteTransaction never ran or the entry
            // expired, the cast yields null and the indexer throws NullReferenceException. Writing
            // the same file id again replaces the previous state.
            var fileUploadStates = (ConcurrentDictionary<string, VaultTransactionFileUploadState>)_cache.Get(GetFileUploadStatesKey(state.TransactionId));
            fileUploadStates[state.FileId] = state;
        }

        private static string GetFileUploadStatesKey(string transactionId)
        {
            return transactionId + "-fileUploadStates";
        }
    }
}
