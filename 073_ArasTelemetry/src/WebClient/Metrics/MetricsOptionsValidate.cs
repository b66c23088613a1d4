/*
 * Validates metrics options by narrowing the inherited exporter check, so metrics reject any
 * exporter name that the AppInsights exporter reports as supported.
 */
using Aras.Telemetry.Exporters.WebClient;
using Microsoft.Extensions.Options;

namespace Aras.Telemetry.WebClient.Metrics;

internal class MetricsOptionsValidate : OptionsValidate<MetricsOptions>
{
    internal MetricsOptionsValidate(
        Exporters.TelemetryExporters telemetryExporters,
        TelemetryExporters webClientTelemetryExporters) : base(telemetryExporters, webClientTelemetryExporters)
    {
    }

    protected override bool IsExporterSupported(string exporter)
    {
        // Both checks must pass, so an exporter the base accepts is still rejected for metrics
        // when AppInsights claims it.
        return base.IsExporterSupported(exporter)
               && !TelemetryExporters.AppInsights.IsSupported(exporter);
    }
}
