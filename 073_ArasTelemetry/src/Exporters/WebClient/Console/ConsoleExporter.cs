/*
 * Console web-client exporter; it passes no validator, so its bound settings are not checked.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Exporters.WebClient.Console;

internal class ConsoleExporter : ExporterBase<ConsoleExporterOptions>
{
    internal ConsoleExporter(IServiceCollection services, IConfiguration configuration) : base(services,
        configuration)
    {
    }
}
