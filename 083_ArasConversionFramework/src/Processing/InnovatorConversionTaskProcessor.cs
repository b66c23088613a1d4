/*
 * Picks a task-selection strategy from the cycle settings and runs batches. Under the lock shared
 * by cycles with the same database and rule name, it asks the strategy how many more tasks may
 * start, fetches up to that many, and processes each one. A task that throws is logged and the
 * batch moves on; only cancellation stops the batch. Logging goes through LoggerExtensions, which
 * skip a null logger, and the rule, database and user text is sanitized once in the constructor.
 */
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Settings;
using Aras.IOM;
using Aras.Veracode;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;

namespace Aras.ConversionFramework.Processing
{
    internal class InnovatorConversionTaskProcessor
    {
        private readonly IConversionSettings _conversionSettings;
        private readonly IProcessingCycleSettings _processingCycleConfig;
        private readonly IServerConnection _serverConnection;
        private readonly ProcessingCyclesLocks _processingCyclesLocks;
        private readonly ILogger _logger;
        private readonly string _logConversionRuleName;
        private readonly string _logDb;
        private readonly string _logUser;

        internal ProcessingStrategyBase ProcessingStrategy { get; set; }

        /// <summary>
        /// With no settings or locks, Init picks the default strategy, and Start takes the default
        /// lock of a fresh lock table.
        /// </summary>
        internal InnovatorConversionTaskProcessor(IServerConnection serverConnection)
            : this(serverConnection, null, null, null, null)
        { }

        internal InnovatorConversionTaskProcessor(
            IServerConnection serverConnection,
            IConversionSettings conversionSettings,
            IProcessingCycleSettings cycleConfig,
            ProcessingCyclesLocks processingCyclesLocks = null,
            ILogger logger = null)
        {
            _processingCycleConfig = cycleConfig;
            _serverConnection = serverConnection;
            _conversionSettings = conversionSettings;
            // When no table is given, a private one is created, so such a processor is not
            // serialized with any other.
            _processingCyclesLocks = processingCyclesLocks ?? new ProcessingCyclesLocks();
            _logger = logger;

            Init();

            // The sanitized names are needed only for log messages, so they stay null when there
            // is no logger.
            if (logger != null)
            {
                _logConversionRuleName = VeracodeHelper.SanitizeString(_processingCycleConfig.ConversionRuleName);
                _logDb = VeracodeHelper.SanitizeString(_processingCycleConfig.DB);
                _logUser = VeracodeHelper.SanitizeString(_processingCycleConfig.User);
            }
        }

        private void Init()
        {
            ProcessingStrategyBase strategy;
            // An empty rule name counts as no rule. The default strategy takes tasks of every rule
            // not named by a configured cycle.
            if (_processingCycleConfig == null || string.IsNullOrEmpty(_processingCycleConfig.ConversionRuleName))
            {
                strategy = new ProcessingStrategyDefault(_serverConnection, _conversionSettings);
            }
            else
            {
                strategy = new ProcessingStrategyConversionRule(_serverConnection, _processingCycleConfig.ConversionRuleName);
            }

            ProcessingStrategy = strategy;
        }

        internal void Start(int maxCount, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The lock is held across both the count and the processing, so another cycle with the
            // same key cannot start its count until this batch is done.
            lock (_processingCyclesLocks[_processingCycleConfig])
            {
                cancellationToken.ThrowIfCancellationRequested();
                // For example, maxCount 10 with 4 tasks already converting gives 6. A result of
                // zero or below skips processing.
                int availableTasksCount = this.ProcessingStrategy.GetAvailableTaskCount(maxCount);
                _logger.GetAvailableTask(
                                        _logConversionRuleName,
                                        _logDb,
                                        _logUser,
                                        VeracodeHelper.SanitizeString(availableTasksCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                        VeracodeHelper.SanitizeString(maxCount.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                if (availableTasksCount >= 1)
                {
                    ProcessConversionTasks(availableTasksCount, cancellationToken);
                }
            }
        }

        internal void ProcessConversionTasks(int count, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // ToList runs the strategy's query once, so the count logged next matches the tasks
            // processed.
            var conversionTasks = ProcessingStrategy.GetConversionTaskForProcess(count, _logger).ToList();
            _logger.GetConversionTaskForProcess(_logConversionRuleName, _logDb, _logUser, VeracodeHelper.SanitizeString(conversionTasks.Count().ToString(System.Globalization.CultureInfo.InvariantCulture)), VeracodeHelper.SanitizeString(count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            foreach (var conversionTask in conversionTasks)
            {
                try
                {
                    // Cancellation is checked before each task and is rethrown below, which ends
                    // the batch. Any other exception fails only that task.
                    cancellationToken.ThrowIfCancellationRequested();
                    _logger.TaskStarted(_logConversionRuleName, _logDb, _logUser, VeracodeHelper.SanitizeString(conversionTask.ID));
                    conversionTask.Process();
                    _logger.TaskFinished(_logConversionRuleName, _logDb, _logUser, VeracodeHelper.SanitizeString(conversionTask.ID));
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception e)
                {
                    _logger.TaskFailed(e, _logConversionRuleName, _logDb, _logUser, VeracodeHelper.SanitizeString(conversionTask.ID));
                }
            }
        }
    }
}
