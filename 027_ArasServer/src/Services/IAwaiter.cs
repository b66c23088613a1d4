/*
 * Abstracts an asynchronous delay of a given duration that a token can cancel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.Server.Services
{
    internal interface IAwaiter
    {
        Task WaitAsync(TimeSpan duration, CancellationToken token = default);
    }
}
