/*
 * Extends the shared exporters options with console and Grafana Faro options, each starting as a
 * new instance rather than null.
 */
using Aras.Telemetry.Exporters.WebClient.Console;
using Aras.Telemetry.Exporters.WebClient.GrafanaFaro;

namespace Aras.Telemetry.Exporters.WebClient;

internal class TelemetryExportersOptions : Exporters.TelemetryExportersOptions
{
    public ConsoleExporterOptions Console { get; set; } = new();
    public GrafanaFaroExporterOptions GrafanaFaro { get; set; } = new();
}
