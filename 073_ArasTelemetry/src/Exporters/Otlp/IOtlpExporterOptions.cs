using OpenTelemetry;
using OpenTelemetry.Exporter;

namespace Aras.Telemetry.Exporters.Otlp;

/// <summary>
/// An OTLP exporter's settings as handed on to the web client.
/// </summary>
internal interface IOtlpExporterOptions : IExporterOptions
{
    Uri Endpoint { get; }

    OtlpExportProtocol Protocol { get; }

    ExportProcessorType ExportProcessorType { get; set; }

    BatchExportProcessorOptions<System.Diagnostics.Activity> BatchExportProcessorOptions { get; set; }
}
