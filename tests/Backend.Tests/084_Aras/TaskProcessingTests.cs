/*
 * Checks two background parts of the conversion service: ConversionPlanner runs every queued item
 * without exceeding its limit on concurrent work, and KeepAliveBackgroundService pings the URLs
 * registered with KeepAliveManager on a timer.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Aras.ConversionFramework;
using Aras.ConversionFramework.TaskProcessing;
using Backend.Tests.ArasIOMServerExtensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.ConversionServer
{
    public class TaskProcessingTests
    {
        [Fact]
        public void ConversionPlanner_RunsAllQueuedWorkAtMostMaxAtOnce()
        {
            var planner = new ConversionPlanner(Options.Create(new ConversionServiceOptions { MaxConversionTaskExecuting = 2 }), NullLogger<ConversionPlanner>.Instance);
            int running = 0, highest = 0, done = 0;
            // Released once all six work items have signalled.
            using var allDone = new CountdownEvent(6);

            for (int i = 0; i < 6; i++)
            {
                planner.AddToQueue(() =>
                {
                    // Number running at this moment, including this one; the highest value seen is
                    // the concurrency reached.
                    var now = Interlocked.Increment(ref running);
                    InterlockedMax(ref highest, now);
                    Thread.Sleep(50);
                    Interlocked.Decrement(ref running);
                    Interlocked.Increment(ref done);
                    allDone.Signal();
                });
            }

            Assert.True(allDone.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(6, done);
            // At least one ran and never more than the limit of 2.
            Assert.InRange(highest, 1, 2);
        }

        /// <summary>
        /// Atomic maximum: the loop ends once target is already at least value or the
        /// compare-exchange succeeds, and retries if another thread changed target in between. With
        /// target 1 and value 2, target becomes 2 unless it moved first.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }

        [Fact]
        public async Task KeepAliveBackgroundService_PingsEnabledUrlEveryInterval()
        {
            using var server = new OAuthListener((request, body) => (200, string.Empty));
            var manager = new KeepAliveManager(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(), NullLogger<KeepAliveManager>.Instance);
            // Pings every 0.05 seconds.
            var options = new ConversionServiceOptions { KeepAliveRequests = new KeepAliveRequestsOptions { Enabled = true, IntervalSeconds = 0.05 } };
            var service = new KeepAliveBackgroundService(Options.Create(options), manager, NullLogger<KeepAliveBackgroundService>.Instance);
            // Registers the URL to ping; the service only pings registered URLs.
            manager.EnableKeepAlive(new Uri(server.Url + "ConversionService"));

            await service.StartAsync(CancellationToken.None);
            // Waits up to five seconds for three pings.
            for (int i = 0; i < 100 && server.Requests.Count < 3; i++)
            {
                await Task.Delay(50);
            }
            await service.StopAsync(CancellationToken.None);

            Assert.True(server.Requests.Count >= 3);
            // Every request went to the registered path.
            Assert.All(server.Requests, r => Assert.Equal("/ConversionService", r.Path));
        }
    }
}
