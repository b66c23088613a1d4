/*
 * Options for trace export, bound from the "Tracing" path by default.
 */
namespace Aras.Telemetry.Traces;

internal class TracesOptions : TelemetryExportableOptions
{
    public TracesOptions() : base(ConfigurationPathDefault)
    {
    }

    public new const string ConfigurationPathDefault = "Tracing";
}
