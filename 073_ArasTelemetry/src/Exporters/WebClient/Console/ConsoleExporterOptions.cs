/*
 * Options for the console web-client exporter, read from
 * Exporters:Aras.Telemetry.Exporter.WebClient.Console, with the same name listed in ReservedNames.
 */
using System.Text.Json.Serialization;

namespace Aras.Telemetry.Exporters.WebClient.Console;

internal class ConsoleExporterOptions : ExporterOptionsBase
{
    public const string NameDefault = "WebClient.Console";

    [JsonIgnore] public override string ConfigurationKey => "Aras.Telemetry.Exporter.WebClient.Console";

    public override string Name => NameDefault;
}
