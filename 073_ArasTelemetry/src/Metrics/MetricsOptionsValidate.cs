/*
 * Applies the shared exporter validation and also rejects Application Insights, so a metrics
 * exporter list naming it fails validation.
 */
using Aras.Telemetry.Exporters;
#pragma warning disable S6608

namespace Aras.Telemetry.Metrics;

internal class MetricsOptionsValidate(TelemetryExporters telemetryExporters)
  : TelemetryExportableOptionsValidate<MetricsOptions>(telemetryExporters)
{
    protected override bool IsExporterSupported(string exporter)
    {
        return base.IsExporterSupported(exporter) && !TelemetryExporters.AppInsights.IsSupported(exporter);
    }
}
