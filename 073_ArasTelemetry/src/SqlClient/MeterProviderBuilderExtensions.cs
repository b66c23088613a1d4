/*
 * Registers the SQL client meter by name and adds a new ArasSqlClientMetrics as meter provider
 * instrumentation.
 */
using OpenTelemetry.Metrics;

namespace Aras.Telemetry.SqlClient;

internal static class MeterProviderBuilderExtensions
{
    public static MeterProviderBuilder AddArasSqlClientInstrumentation(this MeterProviderBuilder builder)
    {
        builder.AddMeter(ArasSqlClientMetrics.InstrumentationName);
        return builder.AddInstrumentation(sp => new ArasSqlClientMetrics());
    }
}
