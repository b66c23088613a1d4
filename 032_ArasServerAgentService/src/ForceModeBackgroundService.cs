/*
 * Base for services that process items from a shared AsyncCollection one at a time until the
 * application starts stopping. Each iteration opens a tracing activity, waits for the next item
 * and hands it to DoCycleAsync. Failures are logged through LogForceCycleFailed and the loop moves
 * on to the next item, while cancellation is swallowed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace Aras.Server.Agent.Service
{
    internal abstract class ForceModeBackgroundService<T> : TracedBackgroundService
    {
        private readonly AsyncCollection<T> _collection;
        private readonly IHostApplicationLifetime _applicationLifetime;

        protected readonly ILogger Logger;

        internal abstract Task DoCycleAsync(T item, CancellationToken cancellationToken);

        protected abstract void LogForceCycleFailed(Exception ex);

        protected ForceModeBackgroundService(
            IHostApplicationLifetime applicationLifetime,
            AsyncCollection<T> collection,
            ILogger<ForceModeBackgroundService<T>> logger,
            string activityName) : base(activityName)
        {
            _applicationLifetime = applicationLifetime;
            _collection = collection;
            Logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // ApplicationStopping replaces the host token, as in CycleBackgroundService.
            cancellationToken = _applicationLifetime.ApplicationStopping;
            while (!cancellationToken.IsCancellationRequested)
            {
                using Activity activity = ActivitySource.StartActivity(ActivityName, ActivityKind.Producer);
                try
                {
                    // TakeAsync waits until an item is available, so the activity opened above
                    // also spans the idle wait.
                    T item = await _collection.TakeAsync(cancellationToken);

                    await DoCycleAsync(item, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // do nothing
                }
                catch (Exception ex)
                {
                    LogForceCycleFailed(ex);
                }
            }
        }
    }
}
