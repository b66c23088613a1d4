/*
 * Optionally warms up every configured database when the host starts. StartAsync reads two
 * operating parameters. If warmup is on, it configures the property SQL builder factory with the
 * session i18n provider and then warms each database in turn before returning, so startup waits
 * for the whole loop. Each database gets its own DI scope whose HTTP context accessor holds a
 * placeholder request naming that database, and the scoped IWarmupDatabaseService does the work.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aras.Server.Core;
using Aras.Server.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator;
using System.Globalization;

namespace Aras.Server.Services;

internal class ServerWarmupBackgroundService : IHostedService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IInnovatorServerConfig _serverConfig;
    private readonly ILogger<ServerWarmupBackgroundService> _logger;

    public ServerWarmupBackgroundService(ILogger<ServerWarmupBackgroundService> logger,
        IServiceProvider serviceProvider,
        IInnovatorServerConfig serverConfig)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _serverConfig = serverConfig;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("ServerWarmUpBackgroundService started");
        var (isWarmupEnabled, dbLockTimeout) = GetWarmupConfig();

        if (isWarmupEnabled)
        {
            PropertyInfoSqlBuilderFactoryConfigurator.Configure(
                _serviceProvider.GetRequiredService<ISessionI18nProvider>());
            WarmupDatabases(dbLockTimeout, cancellationToken);
        }
        else
        {
            _logger.LogInformation("Server warm up is not enabled");
        }

        return Task.CompletedTask;
    }

    private void WarmupDatabases(int dbLockTimeout, CancellationToken cancellationToken)
    {
        // The database IDs are shuffled, so the warm-up order can differ between starts.
        var dbConnectionIDs = Extensions.CollectionExtensions.Shuffle(_serverConfig.GetDbConnectionConfigs().Select(dbConfig => dbConfig.Id)).ToList();
        foreach (var dbConnectionID in dbConnectionIDs)
        {
            // Cancellation is checked only between databases; a database already being warmed runs
            // to completion.
            cancellationToken.ThrowIfCancellationRequested();

            using var scope = _serviceProvider.CreateScope();
            var scopedProvider = scope.ServiceProvider;
            
            // Set before the warmup service is resolved, so services built in this scope find the
            // DATABASE header in the current context.
            MockHttpConnection(dbConnectionID, scopedProvider);
            var warmupDatabaseService = scopedProvider.GetRequiredService<IWarmupDatabaseService>();
            warmupDatabaseService.WarmupDatabase(dbConnectionID, dbLockTimeout);
        }
    }

    private (bool, int) GetWarmupConfig()
    {
        // Defaults apply when a parameter is absent: warmup off and a 300-second lock timeout.
        // Values are converted with the invariant culture, e.g. "true" gives true and "600" gives
        // 600.
        bool isWarmupEnabled = Convert.ToBoolean(_serverConfig.GetOperatingParameter(@"InitializeDatabasesOnStartup", false), CultureInfo.InvariantCulture);
        int timeoutInSeconds = Convert.ToInt32(_serverConfig.GetOperatingParameter(@"InitializeDatabasesOnStartupTimeoutSeconds", 300), CultureInfo.InvariantCulture);

        return (isWarmupEnabled, timeoutInSeconds);
    }

    private static void MockHttpConnection(string databaseName, IServiceProvider serviceProvider)
    {
        var mockedHttp = new DefaultHttpContext();
        // The header carries the database connection ID as the database name for this scope.
        mockedHttp.Request.Headers.Add(@"DATABASE", databaseName);

        var contextProvider = serviceProvider.GetRequiredService<IHttpContextAccessor>();
        contextProvider.HttpContext = mockedHttp;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // No action needed prior to shutdown
        return Task.CompletedTask;
    }
}
