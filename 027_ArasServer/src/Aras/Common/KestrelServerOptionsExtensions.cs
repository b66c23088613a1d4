/*
 * Registers a KestrelServerOptions setup that first binds the whole Kestrel configuration section,
 * then rebuilds the two minimum data rate limits from their own subsections, since MinDataRate
 * takes its values only through its constructor. A missing subsection, or a missing key within
 * one, falls back to the defaults of the nested options class.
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

                var minRequestBodyDataRateOptionsRaw = configuration.GetSection("Kestrel:Limits:MinRequestBodyDataRate")
                                                       .Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinRequestBodyDataRate = new MinDataRate(minRequestBodyDataRateOptionsRaw.BytesPerSecond, minRequestBodyDataRateOptionsRaw.GracePeriod);

                var minResponseDataRateOptionsRaw = configuration.GetSection("Kestrel:Limits:MinResponseDataRate")
                                                        .Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinResponseDataRate = new MinDataRate(minResponseDataRateOptionsRaw.BytesPerSecond, minResponseDataRateOptionsRaw.GracePeriod);
            });
        }

        /// <summary>
        /// Plain holder the binder can fill; an absent section gives 240 bytes per second with a 5
        /// second grace period.
        /// </summary>
        private class KestrelDataRateOptions
        {
            public double BytesPerSecond { get; set; } = 240;
            public TimeSpan GracePeriod { get; set; } = TimeSpan.FromSeconds(5);
        }
    }
}
