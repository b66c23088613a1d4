/*
 * Base for services that repeat a unit of work at a fixed interval until the application starts
 * stopping. Derived classes supply DoCycleAsync and four logging hooks. Each pass runs in its own
 * tracing activity, logs its start, runs the work, logs its finish, then waits the interval.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Agent.Service
{
    internal abstract class CycleBackgroundService : TracedBackgroundService
    {
        private readonly IHostApplicationLifetime _applicationLifetime;
        private readonly TimeSpan _interval;

        internal abstract Task DoCycleAsync(CancellationToken cancellationToken);

        protected readonly ILogger Logger;

        protected abstract void LogCycleStarted();
        protected abstract void LogCycleFinished();
        protected abstract void LogCycleStopped();
        protected abstract void LogCycleFailed(Exception ex);

        protected CycleBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            ILogger<CycleBackgroundService> logger,
            TimeSpan interval, string activityName) :
            base(activityName)
        {
            _applicationLifetime = applicationLifetime;
            Logger = logger;
            _interval = interval;
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // The host's token is replaced by ApplicationStopping, so the loop ends when the
            // application begins stopping.
            cancellationToken = _applicationLifetime.ApplicationStopping;
            while (!cancellationToken.IsCancellationRequested)
            {
                using Activity activity = ActivitySource.StartActivity(ActivityName, ActivityKind.Producer);
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    LogCycleStarted();

                    await DoCycleAsync(cancellationToken);
                    LogCycleFinished();
                    // Cancellation during this delay lands in the OperationCanceledException
                    // handler, logs a stop, and the loop condition then exits.
                    await Task.Delay(_interval, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    LogCycleStopped();
                }
                catch (Exception ex)
                {
                    LogCycleFailed(ex);
                    // After a failure the service still waits a full interval, so a cycle that
                    // keeps failing is retried once per interval rather than immediately.
                    await Task.Delay(_interval, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
