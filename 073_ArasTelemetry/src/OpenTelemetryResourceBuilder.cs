/*
 * Describes the running service to OpenTelemetry. It names the service after the entry assembly
 * and takes the version from that assembly's informational version attribute, so both must be
 * present.
 */
using OpenTelemetry.Resources;
using System.Reflection;

namespace Aras.Telemetry
{
    internal static class OpenTelemetryResourceBuilder
    {
        internal static ResourceBuilder Create()
        {
            Assembly assembly = Assembly.GetEntryAssembly()!;

            return ResourceBuilder
                .CreateDefault()
                .AddService(assembly.GetName().Name!, serviceVersion: assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion);
        }
    }
}
