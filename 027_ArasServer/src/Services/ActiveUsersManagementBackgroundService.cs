/*
 * Runs a loop for the life of the host. It waits one cleanup interval, then, for each database
 * listed in the server config, deletes the ActiveUser rows that have been idle longer than the
 * session idle timeout. Each database gets its own DI scope and IDatabase, whose connections are
 * closed whatever happens. A failure on one database is logged and does not stop the rest.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aras.Server.Configuration;
using Aras.Server.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aras.Server.Services
{
    /// <summary>
    /// Every cleanup interval, removes from each configured database the active users whose last
    /// activity is older than the session idle timeout. A failing database is logged and tried
    /// again at the next interval.
    /// </summary>
    internal class ActiveUsersManagementBackgroundService : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IInnovatorServerConfig _serverConfig;
        private readonly IAwaiter _awaiter;
        private readonly TimeSpan _cleanupInterval;
        private readonly TimeSpan _sessionIdleTimeout;
        private readonly ILogger<ActiveUsersManagementBackgroundService> _logger;

        public ActiveUsersManagementBackgroundService(
            IServiceProvider serviceProvider,
            IInnovatorServerConfig serverConfig,
            IAwaiter awaiter,
            IOptions<ActiveUsersManagementOptions> options,
            IOptions<SessionOptions> sessionOptions,
            ILogger<ActiveUsersManagementBackgroundService> logger)
        {
            _serviceProvider = serviceProvider;
            _serverConfig = serverConfig;
            _awaiter = awaiter;
            _cleanupInterval = options.Value.CleanupInterval;
            _sessionIdleTimeout = sessionOptions.Value.IdleTimeout;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The wait comes first, so the first cleanup runs one interval after start. With
                // Awaiter, a cancelled token ends the wait by throwing TaskCanceledException,
                // which leaves the loop.
                await _awaiter.WaitAsync(_cleanupInterval, stoppingToken);

                // The database list is read again every cycle, so databases added to the
                // configuration are included.
                foreach (var databaseId in _serverConfig.GetDbConnectionConfigs().Select(config => config.Id))
                {
                    try
                    {
                        RemoveInactiveUsers(databaseId);
                    }
                    catch (Exception exception)
                    {
                        _logger.LogWarning(exception, "Active users of {DatabaseId} database were not cleaned up", databaseId);
                    }
                }
            }
        }

        private void RemoveInactiveUsers(string databaseId)
        {
            // A new scope per database keeps each IDatabase separate, and disposing the scope at
            // the end of the method releases its scoped services.
            using var scope = _serviceProvider.CreateScope();
            var database = scope.ServiceProvider.GetRequiredService<IDatabase>();
            try
            {
                var innovatorDatabase = database.InitGlobalDBVariables(databaseId);
                var parameters = new InnovatorDBCommandParameterCollection
                {
                    { "@last_activity", InnovatorDataType.Date, DateTime.UtcNow - _sessionIdleTimeout },
                };
                // The result of ExecuteSQL is logged as the number of rows removed.
                int removed = innovatorDatabase.ExecuteSQL(
                    "DELETE FROM " + innovatorDatabase.GetTableName("ActiveUser") + " WHERE [LAST_ACTIVITY_TIME] < @last_activity",
                    parameters);
                _logger.LogDebug("{Count} inactive users removed from {DatabaseId} database", removed, databaseId);
            }
            finally
            {
                database.CloseDBConnections();
            }
        }
    }
}
