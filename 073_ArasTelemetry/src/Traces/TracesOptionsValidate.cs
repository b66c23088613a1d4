/*
 * Validates trace options with the shared exporter rules and adds no checks.
 */
using Aras.Telemetry.Exporters;

namespace Aras.Telemetry.Traces;

internal class TracesOptionsValidate(TelemetryExporters telemetryExporters)
  : TelemetryExportableOptionsValidate<TracesOptions>(telemetryExporters)
{
}
