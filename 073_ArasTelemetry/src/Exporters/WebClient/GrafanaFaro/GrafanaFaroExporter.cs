/*
 * Grafana Faro web-client exporter; it passes a validator, so a present configuration section must
 * supply Endpoint and ApiKey.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Exporters.WebClient.GrafanaFaro;

internal class GrafanaFaroExporter : ExporterBase<GrafanaFaroExporterOptions>
{
    internal GrafanaFaroExporter(IServiceCollection services, IConfiguration configuration) : base(services,
        configuration, new GrafanaFaroExporterOptionsValidate())
    {
    }
}
