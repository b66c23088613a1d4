/*
 * Holds the identity-list management settings, each starting at a built-in default. The fluent
 * With methods override a value by mutating and returning the same instance. Nothing is checked
 * here; GetConfigurationQuery parses and validates values before handing the object out.
 */
using System;

namespace Aras.Server.Core.Application.IdentityList.Configuration
{
    internal class Configuration
    {
        /// <summary>
        /// The defaults pass GetConfigurationQuery's interval check: 7 days minus 3 hours leaves
        /// 165 hours, far above twice the 5-minute cleanup interval.
        /// </summary>
        internal static readonly TimeSpan ExpiredRecordsCleanupIntervalDefault = TimeSpan.FromMinutes(5);
        internal static readonly TimeSpan DatabaseRecordExpirationIntervalDefault = TimeSpan.FromDays(7);
        internal static readonly TimeSpan LastActivityTimeUpdateIntervalDefault = TimeSpan.FromMinutes(5);
        internal static readonly TimeSpan CacheExpirationIntervalDefault = TimeSpan.FromHours(3);
        /// <summary>
        /// Largest number of expired lists one DatabaseCommand.Execute deletes.
        /// </summary>
        internal const int BatchSizeDefault = 5;

        /// <summary>
        /// Setters are private, so after construction only the With methods change a value.
        /// </summary>
        internal int BatchSize { get; private set; } = BatchSizeDefault;

        internal TimeSpan DatabaseRecordExpirationInterval { get; private set; } = DatabaseRecordExpirationIntervalDefault;

        internal TimeSpan LastActivityTimeUpdateInterval {  get; private set; } = LastActivityTimeUpdateIntervalDefault;

        internal TimeSpan CacheExpirationInterval { get; private set; } = CacheExpirationIntervalDefault;

        internal TimeSpan ExpiredRecordsCleanupInterval { get; private set; } = ExpiredRecordsCleanupIntervalDefault;

        internal Configuration WithBatchSize(int value)
        {
            BatchSize = value;
            return this;
        }

        internal Configuration WithDatabaseRecordExpirationInterval(TimeSpan value)
        {
            DatabaseRecordExpirationInterval = value;
            return this;
        }

        internal Configuration WithLastActivityTimeUpdateInterval(TimeSpan value)
        {
            LastActivityTimeUpdateInterval = value;
            return this;
        }

        internal Configuration WithCacheExpirationInterval(TimeSpan value)
        {
            CacheExpirationInterval = value;
            return this;
        }

        internal Configuration WithExpiredRecordsCleanupInterval(TimeSpan value)
        {
            ExpiredRecordsCleanupInterval = value;
            return this;
        }
    }
}
