/*
 * Builds the configuration and the service container the telemetry tests share. Settings come from
 * an in-memory dictionary, and the container is registered the way a program's start registers
 * telemetry.
 */
using System.Collections.Generic;
using Aras.Telemetry;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests.Telemetry;

internal static class TelemetryTestConfiguration
{
    internal static IConfiguration Build(Dictionary<string, string> settings) =>
        new ConfigurationBuilder().AddInMemoryCollection(settings).Build();

    /// <summary>
    /// Registers telemetry as the programs' starts do and builds the container.
    /// </summary>
    internal static ServiceProvider AddTelemetry(IConfiguration configuration, TryAddTelemetryOptions options)
    {
        var services = new ServiceCollection();
        // The licence checks read the current request through IHttpContextAccessor, so it must be
        // registered.
        services.AddHttpContextAccessor();
        services.TryAddTelemetry(configuration, options);
        // The caller owns the returned provider and disposes it. The validation errors that
        // TryAddTelemetryTests expect come out of this method.
        return services.BuildServiceProvider();
    }
}
