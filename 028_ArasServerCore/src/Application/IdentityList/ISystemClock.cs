using System;

namespace Aras.Server.Core
{
    /// <summary>
    /// Gives the current time, so that identity list activity times can be set from one source.
    /// </summary>
    internal interface ISystemClock
    {
        DateTimeOffset UtcNow { get; }
    }
}
