using System.Text.Json.Serialization;

namespace Aras.Telemetry.Exporters.AppInsights;

/// <summary>
/// Application Insights settings, read from Exporters:Aras.Telemetry.Exporter.AppInsights. The
/// connection string names the ingestion endpoint; without one it is built from the key.
/// </summary>
internal class AppInsightsExporterOptions : ExporterOptionsBase
{
    public const string NameDefault = "AppInsights";

    [JsonIgnore] public override string ConfigurationKey => "Aras.Telemetry.Exporter.AppInsights";

    public override string Name => NameDefault;

    public string? InstrumentationKey { get; set; }

    public string? ConnectionString { get; set; }
}
