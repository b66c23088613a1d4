/*
 * Reports the current UTC time through ISystemClock, reading DateTimeOffset.UtcNow on every
 * access.
 */
using System;

namespace Aras.Server.Core
{
    /// <summary>The machine's clock.</summary>
    internal sealed class SystemClock : ISystemClock
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
