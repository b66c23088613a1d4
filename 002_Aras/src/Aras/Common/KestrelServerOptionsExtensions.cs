/*
 * Registers Kestrel option setup. The "Kestrel" section is bound first, then the minimum
 * request-body and response data rates are built explicitly from their own subsections. The lambda
 * runs when the options are first resolved, so it reads the configuration at that point.
 */
using System;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Common
{
    internal static class KestrelServerOptionsExtensions
    {
        public static void ConfigureKestrelOptions(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            services.Configure<KestrelServerOptions>(options =>
            {
                var kestrelSection = configuration.GetSection("Kestrel");
                kestrelSection.Bind(options);

                // A missing subsection makes Get return null, and the defaults apply. A subsection
                // that sets only one property keeps the default for the other.
                var minRequestBodyDataRateOptions = configuration.GetSection("Kestrel:Limits:MinRequestBodyDataRate").Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinRequestBodyDataRate = new MinDataRate(minRequestBodyDataRateOptions.BytesPerSecond, minRequestBodyDataRateOptions.GracePeriod);

                var minResponseDataRateOptions = configuration.GetSection("Kestrel:Limits:MinResponseDataRate").Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinResponseDataRate = new MinDataRate(minResponseDataRateOptions.BytesPerSecond, minResponseDataRateOptions.GracePeriod);
            });
        }

        private class KestrelDataRateOptions
        {
            /// <summary>
            /// By default, a transfer slower than 240 bytes per second is tolerated for a 5-second
            /// grace period.
            /// </summary>
            public double BytesPerSecond { get; set; } = 240;
            public TimeSpan GracePeriod { get; set; } = TimeSpan.FromSeconds(5);
        }
    }
}
