/*
 * Groups the App Insights exporter with the OTLP exporter collection. CreateDefault builds both
 * from the same services and configuration, so each one registers its options while it is
 * constructed. A name is supported when either group recognizes it.
 */
using Aras.Telemetry.Exporters.AppInsights;
using Aras.Telemetry.Exporters.Otlp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Exporters;

internal class TelemetryExporters
{
    internal TelemetryExporters(AppInsightsExporter appInsightsExporter, OtlpExporters otlpExporters)
    {
        AppInsights = appInsightsExporter;
        Otlp = otlpExporters;
    }

    internal AppInsightsExporter AppInsights { get; }
    internal OtlpExporters Otlp { get; }

    internal static TelemetryExporters CreateDefault(IServiceCollection services, IConfiguration configuration) =>
        new(new AppInsightsExporter(services, configuration), new OtlpExporters(services, configuration));

    internal bool IsSupported(string name) => AppInsights.IsSupported(name) || Otlp.IsSupported(name);
}
