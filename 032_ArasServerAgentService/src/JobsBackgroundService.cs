/*
 * Runs one jobs-processing pass on each tick of the CycleBackgroundService base, which is given
 * the cycle's Interval in seconds. Each pass takes a server connection for the configured database
 * and user from the shared pool. It hands that connection, the cycle settings and the logger to a
 * new JobsProcessor and starts it under the pass's cancellation token. The database and user names
 * are sanitized once in the constructor, and those copies are reused in every log call.
 */
using Aras.Server.Agent.Jobs;
using Aras.Server.Agent.Jobs.Infrastructure;
using Aras.IOM.ServerExtensions;
using Aras.Veracode;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.Server.Agent.Service
{
    internal class JobsBackgroundService : CycleBackgroundService
    {
        private readonly JobsCycleSettings _jobsCycleSettings;
        private readonly IServerConnectionPool _connectionPool;
        private readonly string _logDb;
        private readonly string _logUser;

        public JobsBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            JobsCycleSettings jobsCycleSettings,
            IServerConnectionPool connectionPool,
            ILogger<JobsBackgroundService> logger)
            : base(applicationLifetime, logger, TimeSpan.FromSeconds(jobsCycleSettings.Interval), "JobsProcessing")
        {
            _jobsCycleSettings = jobsCycleSettings;
            _connectionPool = connectionPool;
            // Only the sanitized copies go into log messages; the raw DB and User values still
            // choose the pooled connection.
            _logDb = VeracodeHelper.SanitizeString(_jobsCycleSettings.DB);
            _logUser = VeracodeHelper.SanitizeString(_jobsCycleSettings.User);
        }

        #region CycleBackgroundService Overrides

        internal override Task DoCycleAsync(CancellationToken cancellationToken)
        {
            // Throws before the pool is touched if a stop has already been requested, so a
            // cancelled pass never opens a connection.
            cancellationToken.ThrowIfCancellationRequested();
            Logger.JobsGetServerConnection(_logDb, _logUser);
            var connection = _connectionPool.GetServerConnection("Jobs processing", _jobsCycleSettings.DB, _jobsCycleSettings.User);

            var jobsProcessor = new JobsProcessor(connection, _jobsCycleSettings, Logger);
            jobsProcessor.Start(cancellationToken);

            // Nothing returned by Start is awaited, so the task handed back to the base class is
            // already completed.
            return Task.CompletedTask;
        }
        
        protected override void LogCycleStarted()
        {
            Logger.JobsCycleStarted(_logDb, _logUser);
        }

        protected override void LogCycleFinished()
        {
            Logger.JobsCycleFinished(_logDb, _logUser);
        }

        protected override void LogCycleStopped()
        {
            Logger.JobsCycleStopped(_logDb, _logUser);
        }

        protected override void LogCycleFailed(Exception ex)
        {
            Logger.JobsCycleFailed(_logDb, _logUser, ex);
        }

        #endregion
    }
}
