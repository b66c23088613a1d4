/*
 * Runs a hosted background loop that, when keep-alive requests are enabled in the options, calls
 * the keep-alive manager and then waits a configured interval, until the host asks it to stop. A
 * failed call is logged as a warning and retried after the same interval rather than ending the
 * service.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.ConversionFramework
{
    /// <summary>
    /// Performs a service to keep the ConversionService alive.
    /// </summary>
    internal class KeepAliveBackgroundService : BackgroundService
    {
        /// <summary>
        /// Fallback of 600 seconds, used when the configured interval is missing, zero or negative.
        /// </summary>
        private const int DefaultDelayInSeconds = 10 * 60;

        private readonly ConversionServiceOptions _options;
        private readonly ILogger<KeepAliveBackgroundService> _logger;
        private readonly KeepAliveManager _keepAliveManager;

        public KeepAliveBackgroundService(IOptions<ConversionServiceOptions> options,
            KeepAliveManager keepAliveManager,
            ILogger<KeepAliveBackgroundService> logger)
        {
            _options = options.Value;
            _keepAliveManager = keepAliveManager;
            _logger = logger;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("KeepAlive background service started.");
            // A null KeepAliveRequests section or a false or missing Enabled flag both count as
            // disabled.
            if (_options.KeepAliveRequests?.Enabled != true)
            {
                _logger.LogInformation("KeepAlive background service is disabled in configs.");
                return;
            }

            await BackgroundProcessing(stoppingToken);
        }

        private async Task BackgroundProcessing(CancellationToken stoppingToken)
        {
            var intervalSeconds = _options.KeepAliveRequests?.IntervalSeconds ?? 0.0;
            // For example, IntervalSeconds 30 gives a 30-second delay, while 0 or -5 gives ten
            // minutes.
            var delay = TimeSpan.FromSeconds(intervalSeconds > 0.0 ? intervalSeconds : DefaultDelayInSeconds);

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await _keepAliveManager.KeepAlive(stoppingToken);
                    await Task.Delay(delay, stoppingToken); // Wait until delay expired
                }
                catch (Exception ex)
                {
                    // Cancellation during a call or a wait also lands here and is logged as a
                    // warning.
                    _logger.LogWarning(ex, "KeepAlive background service failed.");
                    try
                    {
                        // On a cancelled token this throws at once and is swallowed, so the loop
                        // check ends the service quietly.
                        await Task.Delay(delay, stoppingToken); // Wait before retrying
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
        }

        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("KeepAlive background service is stopping.");
            await base.StopAsync(stoppingToken);
        }
    }
}
