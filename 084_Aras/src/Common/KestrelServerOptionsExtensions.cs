/*
 * Registers a configuration step for KestrelServerOptions. It binds the whole Kestrel section,
 * then sets the minimum request-body and response data rates from their own subsections. Any value
 * not given falls back to 240 bytes per second with a 5-second grace period.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using System;

namespace Aras.Common
{
    internal static class KestrelServerOptionsExtensions
    {
        public static void ConfigureKestrelOptions(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<KestrelServerOptions>(options =>
            {
                var section = configuration.GetSection("Kestrel");
                section.Bind(options);

                var minRequestBodyDataRateSection = configuration.GetSection("Kestrel:Limits:MinRequestBodyDataRate");
                // Get returns null when the subsection is absent, so a fresh object with the 240
                // B/s and 5 s defaults is used. A subsection that sets only one of the two values
                // keeps the default for the other.
                var minRequestBodyDataRate = minRequestBodyDataRateSection.Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinRequestBodyDataRate = new MinDataRate(minRequestBodyDataRate.BytesPerSecond, minRequestBodyDataRate.GracePeriod);
                var minResponseDataRateSection = configuration.GetSection("Kestrel:Limits:MinResponseDataRate");
                var minResponseDataRate = minResponseDataRateSection.Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                // Both limits are assigned after Bind, so these values replace whatever Bind
                // produced for them.
                options.Limits.MinResponseDataRate = new MinDataRate(minResponseDataRate.BytesPerSecond, minResponseDataRate.GracePeriod);
            });
        }

        /// <summary>
        /// Data structure to configure defaults for <see cref="MinDataRate"/>
        /// </summary>
        private class KestrelDataRateOptions
        {
            /// <summary>
            /// Gets or sets bytes per second
            /// </summary>
            public double BytesPerSecond
            {
                get;
                set;
            } = 240d;

            /// <summary>
            /// Gets or sets time period
            /// </summary>
            public TimeSpan GracePeriod
            {
                get;
                set;
            } = TimeSpan.FromSeconds(5d);
        }
    }
}
