/*
 * Optional deployment and tenant names attached to exporter options; either may be null.
 */
namespace Aras.Telemetry.Exporters;

internal class TelemetryResource
{
    public string? DeploymentName { get; set; }

    public string? TenantName { get; set; }
}
