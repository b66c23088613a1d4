/*
 * Extension entry points that register telemetry on a service collection. Both hand off to a new
 * TryAddTelemetry run, and the shorter overload uses default options, with licensing and web
 * client telemetry off.
 */
using Aras.Telemetry.Traces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry
{
    internal static class ArasTelemetryModule
    {
        public static void TryAddTelemetry(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            TryAddTelemetry(services, configuration, new TryAddTelemetryOptions());
        }

        public static void TryAddTelemetry(
            this IServiceCollection services,
            IConfiguration configuration,
            TryAddTelemetryOptions options)
        {
            new TryAddTelemetry(services, configuration).Execute(options);
        }
    }
}
