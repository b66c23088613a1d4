/*
 * Exportable options read from the LoggerConfiguration section; the new constant hides the base
 * default path.
 */
namespace Aras.Telemetry.Logs;

internal class LogsOptions : TelemetryExportableOptions
{
    public new const string ConfigurationPathDefault = "LoggerConfiguration";

    public LogsOptions() : base(ConfigurationPathDefault)
    {
    }
}
