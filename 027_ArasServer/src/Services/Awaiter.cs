/*
 * Waits with Task.Delay; a cancelled token ends the wait with TaskCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.Server.Services
{
    internal class Awaiter : IAwaiter
    {
        public Task WaitAsync(TimeSpan duration, CancellationToken token = default) => Task.Delay(duration, token);
    }
}
