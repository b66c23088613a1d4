/*
 * Options for metrics export, bound from the "Metrics" path and also carrying the meter name.
 */
namespace Aras.Telemetry.Metrics;

internal class MetricsOptions : TelemetryExportableOptions
{
    public new const string ConfigurationPathDefault = "Metrics";

    public MetricsOptions() : base(ConfigurationPathDefault)
    {
    }

    internal string MeterName { get; set; }
}
