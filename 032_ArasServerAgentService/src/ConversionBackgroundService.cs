/*
 * Runs one configured conversion processing cycle over and over. CycleBackgroundService owns the
 * loop, the delay and cancellation, and calls DoCycleAsync and the logging hooks that this class
 * fills in. Each pass takes a connection from the shared pool for the cycle's database and user.
 * It then runs an InnovatorConversionTaskProcessor for up to MaxBatch items, passing it the
 * ProcessingCyclesLocks instance that is also given to force-mode conversions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Aras.ConversionFramework.Processing;
using Aras.ConversionFramework.Settings;
using Aras.IOM;
using Aras.IOM.ServerExtensions;
using Aras.Server.Agent.Service.Extensions;
using Aras.Veracode;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Agent.Service
{
    internal class ConversionBackgroundService : CycleBackgroundService
    {
        private readonly IConversionSettings _conversionSettings;
        private readonly IProcessingCycleSettings _processingCycleSettings;
        private readonly IServerConnectionPool _connectionPool;
        private readonly ProcessingCyclesLocks _processingCyclesLocks;
        private readonly string _logConversionRuleName;
        private readonly string _logDb;
        private readonly string _logUser;

        /// <summary>
        /// Interval is read as milliseconds, so a value of 30000 gives a 30 second pause between
        /// passes.
        /// </summary>
        public ConversionBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            IConversionSettings conversionSettings,
            IProcessingCycleSettings processingCycleSettings,
            IServerConnectionPool connectionPool,
            ProcessingCyclesLocks processingCyclesLocks,
            ILogger<ConversionBackgroundService> logger)
            : base(applicationLifetime, logger, TimeSpan.FromMilliseconds(processingCycleSettings.Interval), "ConversionTask")
        {
            _conversionSettings = conversionSettings;
            _processingCycleSettings = processingCycleSettings;
            _connectionPool = connectionPool;
            _processingCyclesLocks = processingCyclesLocks;

            // Sanitized copies are computed once and used only in log calls; the raw DB and user
            // values still go to the connection pool.
            _logConversionRuleName = _processingCycleSettings.ConversionRuleName.SanitizeString();
            _logDb = _processingCycleSettings.DB.SanitizeString();
            _logUser = _processingCycleSettings.User.SanitizeString();
        }

        internal override Task DoCycleAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Logger.ConversionGetServerConnection(_logConversionRuleName, _logDb, _logUser);
            // The pool is asked for a connection by an id derived from the rule name, together
            // with the cycle's database and user.
            var connection = _connectionPool.GetServerConnection(BuildConnectionId(), _processingCycleSettings.DB, _processingCycleSettings.User);

            // A second cancellation check sits between getting the connection and starting the
            // processor, so a stop request made in between skips the batch.
            cancellationToken.ThrowIfCancellationRequested();
            var processor = new InnovatorConversionTaskProcessor(connection, _conversionSettings, _processingCycleSettings, _processingCyclesLocks, Logger);
            // Start runs synchronously, so the completed task is returned only after the batch
            // ends, and the base loop's interval delay starts after the processing.
            processor.Start(_processingCycleSettings.MaxBatch, cancellationToken);

            return Task.CompletedTask;
        }

        private string BuildConnectionId()
        {
            // A null rule name gives "Conversion:", the same id as an empty name. The format
            // matches the force-mode service, so both request the same id for the same rule.
            return $"Conversion:{_processingCycleSettings.ConversionRuleName ?? string.Empty}";
        }

        protected override void LogCycleStarted()
        {
            Logger.ConversionCycleStarted(_logConversionRuleName, _logDb, _logUser);
        }

        protected override void LogCycleFinished()
        {
            Logger.ConversionCycleFinished(_logConversionRuleName, _logDb, _logUser);
        }

        protected override void LogCycleStopped()
        {
            Logger.ConversionCycleStopped(_logConversionRuleName, _logDb, _logUser);
        }

        protected override void LogCycleFailed(Exception ex)
        {
            Logger.ConversionCycleFailed(_logConversionRuleName, _logDb, _logUser, ex);
        }
    }
}
