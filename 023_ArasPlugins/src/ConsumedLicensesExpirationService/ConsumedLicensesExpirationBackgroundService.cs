/*
 * Periodically frees licenses whose holding sessions are gone or idle, across every configured
 * database. Each pass opens a fresh DI scope, takes all license holder IDs from the license
 * storage, and queries each database's ACTIVEUSER table in turn for holders that are missing or
 * idle past the timeout. Stale holders are released at once, and holders with no ACTIVEUSER row
 * move on to the next database. Whatever remains after the last database is released as
 * unreferenced, and passes repeat after the interval until the host cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.Server.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Aras.Plugins.ConsumedLicensesExpirationService
{
    internal class ConsumedLicensesExpirationBackgroundService : BackgroundService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ConsumedLicensesExpirationBackgroundService> _logger;
        private readonly TimeSpan _checkInterval;
        /// <summary>
        /// Null, zero or negative turns off the idle check, so only holders absent from ACTIVEUSER
        /// are released.
        /// </summary>
        private readonly TimeSpan? _expirationTimeout;

        public ConsumedLicensesExpirationBackgroundService(
            IServiceProvider serviceProvider,
            PluginOptions options,
            ILogger<ConsumedLicensesExpirationBackgroundService> logger)
        {
            _serviceProvider = serviceProvider;
            _checkInterval = options.CheckInterval;
            _expirationTimeout = options.ExpirationTimeout;
            _logger = logger;
        }

        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation(
                "Service started with parameters: CheckInterval={CheckInterval}, ExpirationTimeout={ExpirationTimeout}",
                _checkInterval, _expirationTimeout);

            await base.StartAsync(cancellationToken);
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Cancellation is also seen by Task.Delay at the end of the loop, which throws and
            // ends the method if the host stops during the wait.
            while (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogInformation("Starting check iteration at {CheckIterationStartTime}.", DateTime.UtcNow);

                try
                {
                    // The scope and the services resolved from it last for one pass only and are
                    // disposed before the delay.
                    using var scope = _serviceProvider.CreateScope();
                    var serviceProvider = scope.ServiceProvider;
                    var dbConfigIds = serviceProvider.GetRequiredService<IInnovatorServerConfig>()
                        .GetDbConnectionConfigs()
                        .Select(x => x.Id);

                    var licenseStorage = serviceProvider.GetRequiredService<ILicenseStorage>();
                    // Only the keys of the consumed-license map are kept, as session IDs to match
                    // against ARAS_SESSION_ID. ToList is needed because the list is cleared and
                    // refilled for each database.
                    var licenseHoldersToCheck = licenseStorage.GetConsumedLicenses()
                        .Select(licKvp => licKvp.Key)
                        .ToList();
                    var db = serviceProvider.GetRequiredService<IDatabase>();

                    // in case of multitenancy this code checks all consumed licenses for all DBs
                    // every iteration:
                    // 1) selects all non-expired aras sessions from checked DBs
                    // 2) if license holder is absent in session list, it is force-expired

                    // iterate through every DB
                    foreach (var dbConfigId in dbConfigIds)
                    {
                        try
                        {
                            _logger.LogInformation(
                                "Starting DB processing: {DatabaseName}, LicenseHoldersToCheckCount={LicenseHoldersToCheckCount}",
                                dbConfigId, licenseHoldersToCheck.Count);

                            // Once earlier databases have resolved every holder, no further query
                            // is needed, so the database loop stops early.
                            if (!licenseHoldersToCheck.Any())
                            {
                                _logger.LogInformation(
                                    "There are no license holders to check. End check iteration.");
                                break;
                            }

                            try
                            {
                                var innovatorDb = db.InitGlobalDBVariables(
                                    dbConfigId,
                                    System.Data.IsolationLevel.Unspecified,
                                    ApplicationIntent.ReadWrite);

                                // A database without the GenerateTableOfIDs object cannot run the
                                // lookup query, so it is skipped and the list is passed unchanged
                                // to the next database.
                                if (!IsDatabaseInitialized(innovatorDb))
                                {
                                    _logger.LogInformation("Database '{Database}' not initialized, skip checking.",
                                        dbConfigId);
                                    continue;
                                }

                                // Get session ids that must have license consumption releases
                                var expiredLicenseHolders = GetExpiredOrNonExistentLicenseHolders(innovatorDb,
                                        licenseHoldersToCheck);

                                // The list is rebuilt to hold only holders this database has no
                                // row for. Holders found active here drop out and are not released
                                // in this pass.
                                licenseHoldersToCheck.Clear();

                                foreach (var (licenseHolderId, lastActivityTime) in expiredLicenseHolders)
                                {
                                    // A non-null time means the session exists here but is older
                                    // than the threshold, so its licenses are freed now. A null
                                    // time means there is no ACTIVEUSER row, so another database
                                    // may still own the session.
                                    if (lastActivityTime != null)
                                    {
                                        licenseStorage.ReleaseAllLicenses(licenseHolderId);
                                        _logger.LogInformation(
                                            "Released licenses used in session {SessionId}: DB={Database}, LastActivityTime={LastActivityTime}",
                                            licenseHolderId, dbConfigId, lastActivityTime.Value);
                                    }
                                    else
                                    {
                                        licenseHoldersToCheck.Add(licenseHolderId);
                                    }
                                }
                            }
                            finally
                            {
                                // Runs even when the query fails, so each database's connections
                                // are closed before the next one is opened.
                                db.CloseDBConnections();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one database is logged and the loop moves on, with the
                            // list as it stood when the error happened.
                            _logger.UnhandledException(ex, $"Processing DB={dbConfigId} failed.");
                        }
                    }

                    // Holders that no checked database reported as an existing session end up
                    // here. For example, with IDs A, B and C, suppose DB1 has A active and B
                    // expired and no database has a row for C. Then B is released inside the loop
                    // and only C is released here.
                    foreach (var licenseHolderId in licenseHoldersToCheck)
                    {
                        licenseStorage.ReleaseAllLicenses(licenseHolderId);
                        _logger.LogInformation(
                            "Released licenses used in session {SessionId}: not referenced in databases",
                            licenseHolderId);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed so that a failed pass does not stop the hosted
                    // service; the next pass runs after the usual delay.
                    _logger.UnhandledException(ex, "Iteration failed");
                    // Avoid exception entirely due to:
                    // https://learn.microsoft.com/en-us/dotnet/core/compatibility/core-libraries/5.0/exception-from-hosted-service
                }

                await Task.Delay(_checkInterval, cancellationToken);
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Service stopped.");
            await base.StopAsync(cancellationToken);
        }

        private static bool IsDatabaseInitialized(IInnovatorDatabase db)
        {
            using var result =
                db.ExecuteSelectCommand("SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'innovator." +
                                        "[GenerateTableOfIDs]')");

            // Eof means no row came back, so the object does not exist in this database.
            return !result.Eof;
        }

        /// <summary>
        /// Returns holders whose LAST_ACTIVITY_TIME is null or, when a threshold is in use, older
        /// than it; active holders are left out.
        /// </summary>
        private IEnumerable<(string Id, DateTime? LastActivityTime)> GetExpiredOrNonExistentLicenseHolders(
            IInnovatorDatabase db, System.Collections.Generic.List<string> licenseHoldersToCheck)
        {
            var parameters = new InnovatorDBCommandParameterCollection();
            // One comma-joined string carries every ID to the query in a single parameter.
            parameters.Add("@ids", InnovatorDataType.String, string.Join(',', licenseHoldersToCheck));

            // cast ids of license holders that are present in GenerateTableOfIDs UDF
            // with ACTIVEUSER rows per left join to find sessions, that do not exist in
            // ACTIVEUSER (LAST_ACTIVITY_TIME IS NULL) or left session ids in sessions with expired sessions.
            var useExpirationThreshold = this._expirationTimeout.HasValue && _expirationTimeout.Value > TimeSpan.Zero;
            if (useExpirationThreshold)
            {
                // For example, a 30-minute timeout with the current time at 12:00 UTC gives 11:30.
                // A session last active at 11:10 is returned, and one active at 11:45 is not.
                var expirationThreshold = DateTime.UtcNow.Subtract(this._expirationTimeout.Value);
                parameters.Add("@expiration_threshold", InnovatorDataType.Date, expirationThreshold);
            }

            // The threshold clause is appended only when its parameter was added, so the SQL never
            // refers to an undefined @expiration_threshold.
            using var result = db.ExecuteSelectCommand(
                "SELECT t.ID as LICENSE_HOLDER_ID, a.LAST_ACTIVITY_TIME " +
                "FROM innovator.GenerateTableOfIDs(@ids) t " +
                "LEFT JOIN innovator.ACTIVEUSER a WITH(NOLOCK) ON t.ID = a.ARAS_SESSION_ID " +
                "WHERE LAST_ACTIVITY_TIME IS NULL " + (useExpirationThreshold ? "OR LAST_ACTIVITY_TIME < @expiration_threshold" : string.Empty),
                parameters);

            return result.Enumerate().Select((ds) =>
                (ds.GetValue<string>("LICENSE_HOLDER_ID"), ds.GetValue<DateTime?>("LAST_ACTIVITY_TIME")));
        }
    }
}
