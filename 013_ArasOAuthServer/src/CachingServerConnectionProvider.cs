/*
 * Wraps another connection provider with a per-database cache, so repeated requests for the same
 * database can be served from the cache rather than by calling the inner provider again. The inner
 * provider runs only through the factory callback handed to the cache, keyed by database name with
 * a one-day lifetime.
 */
using System;
using System.Threading.Tasks;
using Aras.IOM;
using Aras.OAuth.Server.Infrastructure;
using IdentityServer4.Extensions;
using IdentityServer4.Services;
using Microsoft.Extensions.Logging;

namespace Aras.OAuth.Server
{
    internal class CachingServerConnectionProvider : IServerConnectionProvider
    {
        private readonly IServerConnectionProvider _innerServerConnectionProvider;
        private readonly ICache<IServerConnection> _serverConnectionCache;
        private readonly ILogger _logger;

        internal CachingServerConnectionProvider(IServerConnectionProvider serverConnectionProvider, ICache<IServerConnection> serverConnectionCache, ILogger logger)
        {
            _innerServerConnectionProvider = serverConnectionProvider ?? throw new ArgumentNullException(nameof(serverConnectionProvider));
            _serverConnectionCache = serverConnectionCache ?? throw new ArgumentNullException(nameof(serverConnectionCache));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<IServerConnection> GetServerConnectionAsync(string database)
        {
            // Null and empty names are both rejected with ArgumentNullException before the cache
            // is touched, so neither becomes a cache key.
            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentNullException(nameof(database));
            }

            // The key is the database name and the lifetime is one day; the lambda is the factory
            // the cache uses to create an entry.
            return _serverConnectionCache.GetAsync(
                database,
                TimeSpan.FromDays(1),
                async () =>
                {
                    return await _innerServerConnectionProvider.GetServerConnectionAsync(database);
                },
                _logger);
        }
    }
}
