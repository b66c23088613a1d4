/*
 * Tag names that decide which endpoint, local or system, serves a check.
 */
namespace Aras.HealthChecks;

#nullable enable
internal static class HealthCheckConstants
{
    internal static string LocalHealthCheckTagName = "local";
    internal static string SystemHealthCheckTagName = "system";
}
#nullable disable
