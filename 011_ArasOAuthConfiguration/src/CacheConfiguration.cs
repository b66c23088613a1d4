using System;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Whether, and how long, validated tokens are cached.
    /// </summary>
    internal class CacheConfiguration
    {
        internal CacheConfiguration(bool enabled, TimeSpan duration)
        {
            Enabled = enabled;
            Duration = duration;
        }

        internal bool Enabled { get; }

        internal TimeSpan Duration { get; }
    }
}
