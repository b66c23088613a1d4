/*
 * Validates logs options with the shared exportable rules, checked against the known telemetry
 * exporters.
 */
using Aras.Telemetry.Exporters;

namespace Aras.Telemetry.Logs;

internal class LogsOptionsValidate : TelemetryExportableOptionsValidate<LogsOptions>
{
    internal LogsOptionsValidate(TelemetryExporters telemetryExporters) : base(telemetryExporters)
    {
    }
}
