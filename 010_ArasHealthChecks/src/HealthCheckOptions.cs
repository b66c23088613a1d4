namespace Aras.HealthChecks;

#nullable enable
/// <summary>
/// Settings bound from the "HealthChecks" configuration section.
/// </summary>
internal class HealthCheckOptions
{
    /// <summary>
    /// List of hosts allowed to reach a health check
    /// </summary>
    public string[] AllowedHosts { get; set; } = new[] { "localhost" };
}
#nullable disable
