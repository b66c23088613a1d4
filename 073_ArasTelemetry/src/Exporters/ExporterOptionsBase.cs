/*
 * Common shape of exporter options: each subclass supplies a key and a name, and its settings are
 * read from Exporters:{key}.
 */
using System.Text.Json.Serialization;

namespace Aras.Telemetry.Exporters;

internal abstract class ExporterOptionsBase : IExporterOptions
{
    [JsonIgnore] public string ConfigurationPath => $"Exporters:{ConfigurationKey}";

    public abstract string ConfigurationKey { get; }
    public bool Enabled { get; set; }
    public abstract string Name { get; }
}
