/*
 * Settings handed to web clients: their metrics options plus exporter settings. Both are non-null
 * by default and are filled by the factory in TryAddTelemetry.
 */
using Aras.Telemetry.Exporters.WebClient;
using Aras.Telemetry.WebClient.Metrics;

namespace Aras.Telemetry.WebClient
{
    internal class TelemetryOptions
    {
        public Metrics.MetricsOptions Metrics { get; set; } = new Metrics.MetricsOptions();
        public TelemetryExportersOptions Exporters { get; set; } = new TelemetryExportersOptions();
    }
}
