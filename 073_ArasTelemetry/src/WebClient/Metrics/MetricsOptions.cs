/*
 * Options for web client metrics, bound from WebClient:Telemetry:Metrics, with the exporter list
 * under its ExportTo key.
 */
namespace Aras.Telemetry.WebClient.Metrics
{
    internal class MetricsOptions : TelemetryExportableOptions
    {
        public const string ConfigurationPathDefault = "WebClient:Telemetry:Metrics";

        public MetricsOptions() : base(ConfigurationPathDefault)
        {
        }
    }
}
