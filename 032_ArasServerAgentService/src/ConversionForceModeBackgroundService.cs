/*
 * Executes queued force-conversion requests. ForceModeBackgroundService takes each
 * ConversionForceModeTaskInfo from the shared AsyncCollection and passes it to DoCycleAsync.
 * DoCycleAsync gets a pooled connection for that request's cycle database and user. It then runs
 * an InnovatorConversionTaskProcessor with the same settings and ProcessingCyclesLocks given to
 * the scheduled conversion services. Requests are processed as they arrive, with no interval
 * between them.
 */
using System;
using System.Diagnostics;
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
using Nito.AsyncEx;

namespace Aras.Server.Agent.Service
{
    internal class ConversionForceModeBackgroundService : ForceModeBackgroundService<ConversionForceModeTaskInfo>
    {
        private readonly IConversionSettings _conversionSettings;
        private readonly IServerConnectionPool _serverConnectionPool;
        private readonly ProcessingCyclesLocks _processingCyclesLocks;

        /// <summary>
        /// The logger is created with this class as its category and passed up as the base class's
        /// logger type, which ILogger's covariance allows.
        /// </summary>
        public ConversionForceModeBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            IConversionSettings conversionSettings,
            AsyncCollection<ConversionForceModeTaskInfo> collection,
            IServerConnectionPool connectionPool,
            ProcessingCyclesLocks processingCyclesLocks,
            ILoggerFactory loggerFactory)
            : base(applicationLifetime, collection, loggerFactory.CreateLogger<ConversionForceModeBackgroundService>(), "ConversionForceModeTask")
        {
            _conversionSettings = conversionSettings;
            _serverConnectionPool = connectionPool;
            _processingCyclesLocks = processingCyclesLocks;
        }

        internal override Task DoCycleAsync(ConversionForceModeTaskInfo taskInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Values are sanitized only for the log call; the raw ones are used for the connection
            // below.
            Logger.ConversionGetServerConnection(
                taskInfo.ConversionCycleSettings.ConversionRuleName.SanitizeString(),
                taskInfo.ConversionCycleSettings.DB.SanitizeString(),
                taskInfo.ConversionCycleSettings.User.SanitizeString());
            // Tags the activity the base loop started for this item with the request's task id, so
            // a trace can be matched to the caller's request.
            Activity.Current?.AddTag("TaskId", taskInfo.TaskId);
            // The connection id uses the same format as the scheduled service, so forced and
            // scheduled runs of one rule ask the pool for the same id.
            var connection = _serverConnectionPool.GetServerConnection(BuildConnectionId(taskInfo.ConversionCycleSettings.ConversionRuleName), taskInfo.ConversionCycleSettings.DB, taskInfo.ConversionCycleSettings.User);

            cancellationToken.ThrowIfCancellationRequested();
            var processor = new InnovatorConversionTaskProcessor(connection, _conversionSettings, taskInfo.ConversionCycleSettings, _processingCyclesLocks, Logger);
            // Start blocks until the batch ends, so the next queued item is taken only afterwards.
            processor.Start(taskInfo.ConversionCycleSettings.MaxBatch, cancellationToken);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the exception is logged, without rule, database or user, since failures reach the
        /// base loop outside the per-item context.
        /// </summary>
        protected override void LogForceCycleFailed(Exception ex)
        {
            Logger.ConversionForceCycleFailed(ex);
        }

        private static string BuildConnectionId(string ruleName)
        {
            return $"Conversion:{ruleName ?? string.Empty}";
        }
    }
}
