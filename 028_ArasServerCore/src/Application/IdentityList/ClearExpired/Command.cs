/*
 * Throttles identity-list cleanup so the cache pass and the database pass run at most once per
 * configured cleanup interval. Execute checks the static timestamp through IsNowTimeToClearExpired
 * and also requires the database to have ReadWrite intent. It then clears the cache before
 * deleting database records, and only afterwards stamps the current time.
 */
using Aras.Server.Core.Application.IdentityList.ClearExpiredRecords;
using Aras.Server.Core.Application.IdentityList.Configuration;
using System;
using System.Threading;

namespace Aras.Server.Core.Application.IdentityList.ClearExpired
{
    internal class Command
    {
        /// <summary>
        /// Static, so every Command instance in the process shares it. It is seeded at type
        /// initialization, so the first cleanup waits one full interval. Access goes through
        /// Interlocked so the 64-bit value is never torn.
        /// </summary>
        private static long ClearExpiredLastRunTicks = DateTime.UtcNow.Ticks;
        private readonly Configuration.GetConfigurationQuery _getConfigurationQuery;
        private readonly Application.IdentityList.ClearExpired.ClearExpiredCache _clearExpiredCache;
        private readonly Application.IdentityList.ClearExpiredRecords.Command _clearExpiredRecords;
        private readonly IDatabase _database;

        public Command(Configuration.GetConfigurationQuery getConfigurationQuery,
            ClearExpiredCache clearExpiredCache,
            ClearExpiredRecords.Command clearExpiredRecords,
            IDatabase database)
        {
            _getConfigurationQuery = getConfigurationQuery;
            _clearExpiredCache = clearExpiredCache;
            _clearExpiredRecords = clearExpiredRecords;
            _database = database;
        }

        public virtual void Execute()
        {
            if (IsNowTimeToClearExpired() && _database.InnDatabase.ApplicationIntent == ApplicationIntent.ReadWrite)
            {
                _clearExpiredCache.Execute();
                _clearExpiredRecords.Execute();

                // Reached only if both steps return. An exception leaves the old stamp in place,
                // so the next Execute tries again.
                Interlocked.Exchange(ref ClearExpiredLastRunTicks, DateTime.UtcNow.Ticks);
            }
        }

        private bool IsNowTimeToClearExpired()
        {
            // With the 5-minute default, a last run at 12:00 makes this true only after 12:05 UTC.
            return Interlocked.Read(ref ClearExpiredLastRunTicks) < 
                DateTime.UtcNow.Subtract(ExpiredRecordsCleanupInterval).Ticks;
        }

        private TimeSpan ExpiredRecordsCleanupInterval
        {
            // Each read re-runs the configuration query, so it picks up current server settings
            // and can throw on invalid ones.
            get
            {
                return _getConfigurationQuery.Ask(new Application.IdentityList.Configuration.Request()).ExpiredRecordsCleanupInterval;
            }
        }
    }
}
