/*
 * Plugin settings: a pass every five minutes by default, and no idle timeout unless one is
 * configured.
 */
using System;

namespace Aras.Plugins.ConsumedLicensesExpirationService
{
    internal class PluginOptions
    {
        public TimeSpan CheckInterval { get; set; } = TimeSpan.FromMinutes(5);

        public TimeSpan? ExpirationTimeout { get; set; }
    }
}
