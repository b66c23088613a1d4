/*
 * Options for the Grafana Faro web-client exporter: endpoint, API key and resource names bound
 * from its configuration section.
 */
using System;
using System.Text.Json.Serialization;

namespace Aras.Telemetry.Exporters.WebClient.GrafanaFaro;

internal class GrafanaFaroExporterOptions : ExporterOptionsBase
{
    public const string NameDefault = "WebClient.GrafanaFaro";

    [JsonIgnore] public override string ConfigurationKey => "Aras.Telemetry.Exporter.WebClient.GrafanaFaro";

    public override string Name => NameDefault;

    public Exporters.TelemetryResource Resource { get; set; } = new();

    public Uri? Endpoint { get; set; }

    public string? ApiKey { get; set; }

    /// <summary>
    /// Full keys such as Exporters:Aras.Telemetry.Exporter.WebClient.GrafanaFaro:Endpoint, used so
    /// validation errors name the exact setting.
    /// </summary>
    internal string EndpointConfigurationPath => $"{ConfigurationPath}:Endpoint";
    internal string ApiKeyConfigurationPath => $"{ConfigurationPath}:ApiKey";
}
