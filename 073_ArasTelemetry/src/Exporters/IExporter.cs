namespace Aras.Telemetry.Exporters;

/// <summary>
/// Covariant, so exporters of different option types can be held as IExporter&lt;IExporterOptions&gt;.
/// </summary>
internal interface IExporter<out TExporterOptions> where TExporterOptions : IExporterOptions
{
    TExporterOptions Options { get; }
}
