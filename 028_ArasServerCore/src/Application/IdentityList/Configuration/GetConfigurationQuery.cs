/*
 * Builds a fresh identity-list Configuration on every Ask call from the server's identity list
 * management section, with no caching. Each interval string present in the section replaces its
 * default after ParseTimeSpanString accepts it, and absent ones keep the default.
 * ValidateIntervals then checks the resulting combination. Bad values surface as
 * InnovatorServerException with a looked-up error message.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;

namespace Aras.Server.Core.Application.IdentityList.Configuration
{
    internal class GetConfigurationQuery : IQuery<Request, Configuration>
    {
        private readonly IInnovatorServerConfig _serverConfig;
        private readonly Abstractions.Internal.IErrorLookup _errorLookup;

        /// <summary>
        /// Leaves both dependencies null, so only a subclass that overrides Ask can use this
        /// constructor.
        /// </summary>
        protected GetConfigurationQuery()
        {
        }

        public GetConfigurationQuery(IInnovatorServerConfig serverConfig, Abstractions.Internal.IErrorLookup errorLookup)
        {
            _serverConfig = serverConfig ?? throw new ArgumentNullException(nameof(serverConfig));
            _errorLookup = errorLookup ?? throw new ArgumentNullException(nameof(errorLookup));
        }

        public virtual Configuration Ask(Request request)
        {
            Configuration configuration = new Configuration();
            // A null section or a null option leaves the matching default in place. The batch size
            // is never read here and keeps its default.
            var identityListDbManagementConfig = _serverConfig.GetIdentityListManagementConfig();

            if ((identityListDbManagementConfig?.CacheRecordExpirationInterval) != null)
            {
                configuration.WithCacheExpirationInterval(
                    ParseTimeSpanString(identityListDbManagementConfig.CacheRecordExpirationInterval,
                    nameof(identityListDbManagementConfig.CacheRecordExpirationInterval)));
            }
            if ((identityListDbManagementConfig?.DbRecordExpirationInterval) != null)
            {
                configuration.WithDatabaseRecordExpirationInterval(
                    ParseTimeSpanString(identityListDbManagementConfig.DbRecordExpirationInterval,
                    nameof(identityListDbManagementConfig.DbRecordExpirationInterval)));
            }
            if ((identityListDbManagementConfig?.LastActivityTimeUpdateInterval) != null)
            {
                configuration.WithLastActivityTimeUpdateInterval(
                    ParseTimeSpanString(identityListDbManagementConfig.LastActivityTimeUpdateInterval,
                    nameof(identityListDbManagementConfig.LastActivityTimeUpdateInterval)));
            }
            if ((identityListDbManagementConfig?.ExpiredRecordsCleanupInterval) != null)
            {
                configuration.WithExpiredRecordsCleanupInterval(
                    ParseTimeSpanString(identityListDbManagementConfig.ExpiredRecordsCleanupInterval,
                    nameof(identityListDbManagementConfig.ExpiredRecordsCleanupInterval)));
            }

            // Runs even when every value is a default, so the defaults must satisfy the rule too.
            ValidateIntervals(configuration.DatabaseRecordExpirationInterval,
                configuration.CacheExpirationInterval, configuration.ExpiredRecordsCleanupInterval);

            return configuration;
        }

        private TimeSpan ParseTimeSpanString(string source, string optionName)
        {
            // Parsed with invariant culture, so "1.00:00:00" is one day and "03:00:00" is three
            // hours whatever the server locale. Zero or negative spans fail the Ticks check and
            // throw, as does unparsable text.
            if (TimeSpan.TryParse(source, CultureInfo.InvariantCulture, out var value) && value.Ticks > 0)
            {
                return value;
            }
            else
            {
                throw new InnovatorServerException(_errorLookup.Lookup("GetIdentityListDbManagementConfiguration_InvalidConfigurationValue", optionName));
            }
        }

        private void ValidateIntervals(TimeSpan databaseRecordExpirationInterval, TimeSpan cacheExpirationInterval, TimeSpan expiredRecordsCleanupInterval)
        {
            // The gap between database and cache expiration must exceed twice the cleanup
            // interval. For example, database 1 hour, cache 55 minutes and cleanup 5 minutes leave
            // a 5-minute gap against a 10-minute limit, so this throws.
            // LastActivityTimeUpdateInterval plays no part in the check.
            TimeSpan cloneRecordNotNearExpirationInterval = expiredRecordsCleanupInterval.Multiply(2);
            if (databaseRecordExpirationInterval - cacheExpirationInterval <= cloneRecordNotNearExpirationInterval)
            {
                throw new InnovatorServerException(_errorLookup.Lookup("GetIdentityListDbManagementConfiguration_IntervalsCombinationDoesNotMatch"));
            }
        }
    }
}
