/*
 * Aggregate options shape with logs, metrics, traces and exporter settings. Each property starts
 * as a new instance, so none is null unless assigned.
 */
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Logs;
using Aras.Telemetry.Metrics;
using Aras.Telemetry.Traces;

namespace Aras.Telemetry
{
    internal class TelemetryOptions
    {
        public LogsOptions Logs { get; set; } = new LogsOptions();
        public MetricsOptions Metrics { get; set; } = new MetricsOptions();
        public TracesOptions Traces { get; set; } = new TracesOptions();
        public TelemetryExportersOptions Exporters { get; set; } = new TelemetryExportersOptions();
    }
}
