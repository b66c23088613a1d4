/*
 * Registers a Kestrel options setup that binds the "Kestrel" configuration section onto
 * KestrelServerOptions. It then rebuilds the two minimum data-rate limits from their own
 * subsections. Each rate is read into a private settable class and turned into a MinDataRate, so
 * the values set by this method are the ones that end up on Limits.
 */
using System;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Common
{
    internal static class KestrelServerOptionsExtensions
    {
        public static void ConfigureKestrelOptions(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<KestrelServerOptions>(options =>
            {
                var kestrelConfigurationSection = configuration.GetSection("Kestrel");
                kestrelConfigurationSection.Bind(options);

                // When the subsection is absent, Get returns null and a fresh instance supplies
                // 240 bytes per second with a 5 second grace period.
                var configMinRequestBodyDataRate = configuration
                    .GetSection("Kestrel:Limits:MinRequestBodyDataRate")
                    .Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                // MinDataRate has no setters, so the limit is replaced as a whole object built
                // from the read values.
                options.Limits.MinRequestBodyDataRate = new MinDataRate(
                    bytesPerSecond: configMinRequestBodyDataRate.BytesPerSecond,
                    gracePeriod: configMinRequestBodyDataRate.GracePeriod
                );
                var configMinResponseDataRate = configuration
                    .GetSection("Kestrel:Limits:MinResponseDataRate")
                    .Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinResponseDataRate = new MinDataRate(
                    bytesPerSecond: configMinResponseDataRate.BytesPerSecond,
                    gracePeriod: configMinResponseDataRate.GracePeriod
                );
            });
        }

        // Workaround for Kestrel InvalidOperationException exception when trying to bind
        // https://github.com/aspnet/AspNetCore/issues/8816
        private class KestrelDataRateOptions
        {
            /// <summary>
            /// Defaults apply per property, so a subsection with only BytesPerSecond set to 100
            /// yields 100 bytes per second and a 5 second grace period.
            /// </summary>
            public double BytesPerSecond { get; set; } = 240;
            public TimeSpan GracePeriod { get; set; } = TimeSpan.FromSeconds(5);
        }
    }
}
