/*
 * Initializes a named database while holding a named database lock, so that concurrent callers do
 * not initialize the same database at once. WarmupDatabase sets up the connection and a Polly
 * retry policy. Each attempt runs Warmup inside its own transaction, and a failed lock or
 * initialization can be retried.
 */
using Aras.Server.Core;
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Data;

namespace Aras.Server.Services
{
    internal class WarmupDatabaseService : IWarmupDatabaseService
    {
        private readonly IDatabase _database;
        private readonly IDatabaseInitializer _databaseInitializer;
        private readonly ILogger<WarmupDatabaseService> _logger;

        public WarmupDatabaseService(IDatabase database, IDatabaseInitializer databaseInitializer, ILogger<WarmupDatabaseService> logger)
        {
            _database = database;
            _databaseInitializer = databaseInitializer;
            _logger = logger;
        }

        public void WarmupDatabase(string databaseName, int dbLockTimeout)
        {
            _database.InitGlobalDBVariables(databaseName, IsolationLevel.Unspecified, ApplicationIntent.ReadWrite);

            var innovatorDatabase = _database.InnDatabase;
            // dbLockTimeout sets the command timeout and, converted from seconds to milliseconds
            // in Warmup, the lock wait.
            innovatorDatabase.CommandTimeout = dbLockTimeout;

            var retryCount = 3;

            //Each attempt somewhere between dbLockTimeout/4 and dbLockTimeout/4 + 3 seconds
            var waiteBetweenAttempts = dbLockTimeout / 4;

            // Only InvalidOperationException is retried, including a failed lock, so up to four
            // attempts run in total. With dbLockTimeout 60, each wait is 15 plus Random.Next(4),
            // giving 15 to 18 seconds; integer division makes 10 give 2 to 5.
            var retryPolicy = Policy
                .Handle<InvalidOperationException>()
                .WaitAndRetry(retryCount, retryAttempt => TimeSpan.FromSeconds(waiteBetweenAttempts + Random.Shared.Next(4)), (ex, duration) =>
                {
                    _logger.LogWarning(ex, "An error occurred while warming up database {DatabaseName}, retrying...", databaseName);
                });

            retryPolicy.Execute(() =>
            {
                _logger.LogInformation("Warming up {DatabaseName} database", databaseName);

                innovatorDatabase.BeginTransaction();
                try
                {
                    var dbLocker = (ILockerWithTimeout)innovatorDatabase.CreateDatabaseLocker();
                    Warmup(databaseName, dbLockTimeout, dbLocker);
                    innovatorDatabase.CommitTransaction();
                }
                catch
                {
                    // Any failure rolls back this attempt's transaction before the exception
                    // reaches the policy, so each retry starts in a fresh transaction.
                    innovatorDatabase.RollbackTransaction();
                    throw;
                }

                _logger.LogInformation("Done warming up {DatabaseName} database", databaseName);
            });
        }

        private void Warmup(string databaseName, int dbLockTimeout, ILockerWithTimeout dbLocker)
        {
            var lockTimeoutResult = 0;
            var dbLock = dbLocker.TryGetLock($"InitDatabase_{databaseName}", (int)TimeSpan.FromSeconds(dbLockTimeout).TotalMilliseconds, ref lockTimeoutResult);
            // A negative lock result is turned into InvalidOperationException, which hands the
            // attempt back to the retry policy.
            if (lockTimeoutResult < 0)
            {
                throw new InvalidOperationException($"Unable to get lock for DB initialization, lock result: {lockTimeoutResult}");
            }

            try
            {
                _databaseInitializer.Initialize(databaseName);
            }
            finally
            {
                // The lock is released even if initialization throws, but only when TryGetLock
                // returned a lock object.
                if (dbLock != null)
                {
                    dbLocker.ReleaseLock(dbLock);
                }
            }
        }
    }
}
