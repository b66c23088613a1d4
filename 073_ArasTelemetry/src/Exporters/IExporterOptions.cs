/*
 * Options every exporter exposes: its name and whether it is enabled.
 */
namespace Aras.Telemetry.Exporters;

internal interface IExporterOptions
{
    string Name { get; }

    bool Enabled { get; }
}
