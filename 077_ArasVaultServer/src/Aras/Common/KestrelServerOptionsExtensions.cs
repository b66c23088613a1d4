/*
 * Registers a configuration callback for Kestrel server options. The "Kestrel" configuration
 * section is bound onto the options first. The minimum request-body and response data rates are
 * then rebuilt from their own subsections. Those two limits are MinDataRate objects, so they are
 * constructed explicitly from a plain options class whose defaults fill any missing value.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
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

                // override MinRequestBodyDataRate
                var minRequestBodyDataRateSection = configuration.GetSection("Kestrel:Limits:MinRequestBodyDataRate");
                // When the subsection is absent, Get returns null and the defaults apply, so the
                // limit becomes 240 bytes per second with a 5-second grace period.
                var minRequestBodyDataRateOptions = minRequestBodyDataRateSection.Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinRequestBodyDataRate = new MinDataRate(
                    minRequestBodyDataRateOptions.BytesPerSecond,
                    minRequestBodyDataRateOptions.GracePeriod);

                // override MinResponseDataRate
                var minResponseDataRateSection = configuration.GetSection("Kestrel:Limits:MinResponseDataRate");
                var minResponseDataRateOptions = minResponseDataRateSection.Get<KestrelDataRateOptions>() ?? new KestrelDataRateOptions();
                options.Limits.MinResponseDataRate = new MinDataRate(
                    minResponseDataRateOptions.BytesPerSecond, 
                    minResponseDataRateOptions.GracePeriod);
            });
        }

        private class KestrelDataRateOptions
        {
            public double BytesPerSecond
            {
                get;
                set;
            } = 240;

            
            public TimeSpan GracePeriod
            {
                get;
                set;
            } = TimeSpan.FromSeconds(5);
        }
    }
}
