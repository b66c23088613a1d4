/*
 * Extends the OpenTelemetry OTLP exporter options with a Name and an Enabled flag, and builds the
 * configuration keys for a list of such entries. The base path is
 * "Exporters:Aras.Telemetry.Exporter.OTLP". One entry's path adds ":index", and its name key adds
 * ":Name", so index 0 gives "Exporters:Aras.Telemetry.Exporter.OTLP:0:Name".
 */
using Microsoft.Extensions.Configuration;
using OpenTelemetry;
using OpenTelemetry.Exporter;

namespace Aras.Telemetry.Exporters.Otlp;

/// <summary>
/// Represents the settings used to configure the OTLP trace provider.
/// </summary>
internal class OtlpExporterOptions : OpenTelemetry.Exporter.OtlpExporterOptions, IOtlpExporterOptions
{
    public const string ConfigurationKeyDefault = "Aras.Telemetry.Exporter.OTLP";

    public string Name { get; set; }

    public bool Enabled { get; set; }

    internal static string ConfigurationPath()
    {
        return "Exporters:" + ConfigurationKeyDefault;
    }

    internal static string ConfigurationPath(int index)
    {
        return $"{ConfigurationPath()}:{index}";
    }

    internal static string NameConfigurationPath(int index)
    {
        return ConfigurationPath(index) + ":Name";
    }

    /// <summary>
    /// The explicit interface members read and write the inherited base properties, so both views
    /// share one value.
    /// </summary>
    ExportProcessorType IOtlpExporterOptions.ExportProcessorType
    {
        get => base.ExportProcessorType;
        set => base.ExportProcessorType = value;
    }

    BatchExportProcessorOptions<System.Diagnostics.Activity> IOtlpExporterOptions.BatchExportProcessorOptions
    {
        get => base.BatchExportProcessorOptions;
        set => base.BatchExportProcessorOptions = value;
    }
}
