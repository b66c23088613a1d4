/*
 * Requires an Endpoint and a non-blank ApiKey; the first failed check throws, so a missing
 * Endpoint is reported before ApiKey.
 */
namespace Aras.Telemetry.Exporters.WebClient.GrafanaFaro;

internal class GrafanaFaroExporterOptionsValidate : ExporterOptionsValidate<GrafanaFaroExporterOptions>
{
    public override void Execute(GrafanaFaroExporterOptions options)
    {
        ValidateNotNull(options.Endpoint, options.EndpointConfigurationPath);
        ValidateNotEmpty(options.ApiKey, options.ApiKeyConfigurationPath);
    }
}
