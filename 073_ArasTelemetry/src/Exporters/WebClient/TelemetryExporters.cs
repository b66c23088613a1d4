/*
 * Holds the console and Grafana Faro web-client exporters and answers name-based queries by
 * scanning a shared array built in the constructor.
 */
using System.Linq;
using Aras.Telemetry.Exporters.WebClient.Console;
using Aras.Telemetry.Exporters.WebClient.GrafanaFaro;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Exporters.WebClient;

internal class TelemetryExporters
{
    private readonly IExporter<IExporterOptions>[] _exporters;

    internal TelemetryExporters(ConsoleExporter consoleExporter, GrafanaFaroExporter grafanaFaroExporter)
    {
        Console = consoleExporter;
        GrafanaFaro = grafanaFaroExporter;
        // Name queries only see exporters in this array, so a new exporter must be added here as
        // well as exposed as a property.
        _exporters = new IExporter<IExporterOptions>[] {Console, GrafanaFaro};
    }

    internal ConsoleExporter Console { get; }

    internal GrafanaFaroExporter GrafanaFaro { get; }

    internal static TelemetryExporters CreateDefault(IServiceCollection services,
                                                     IConfiguration configuration) =>
        new(new ConsoleExporter(services, configuration), new GrafanaFaroExporter(services, configuration));

    /// <summary>
    /// Names compare exactly; a disabled exporter still counts as supported, but it does not count
    /// as enabled.
    /// </summary>
    internal bool IsAnyExporterEnabled(string name) =>
        _exporters.Any(x => x.Options.Enabled && x.Options.Name == name);

    internal bool IsSupported(string name) => _exporters.Any(x => x.Options.Name == name);
}
