/*
 * Wires the Aras health checks into an ASP.NET Core app: it binds host options from configuration,
 * maps two tag-filtered endpoints and registers the read-files check with its shared access
 * checker. Checks tagged local are served at /health/local and those tagged system at
 * /health/system, and both endpoints answer only requests for the configured hosts.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Aras.HealthChecks;

internal static class Extensions
{
    internal static IServiceCollection ConfigureArasHealthChecks(this IServiceCollection services)
    {
        // Fills the Aras HealthCheckOptions, which holds AllowedHosts, from the HealthChecks
        // configuration section.
        services.AddOptions<HealthCheckOptions>().BindConfiguration("HealthChecks");
        return services;
    }

    internal static IEndpointRouteBuilder MapArasHealthChecks(this IEndpointRouteBuilder endpoints,
        HealthCheckOptions options, Func<HealthCheckRegistration, bool>? predicate = null,
        Action<EndpointBuilder>? convention = null)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // A check is served here only if it carries the system tag and the caller's predicate
        // accepts it; a null predicate accepts every tagged check, and responses use the
        // HealthChecks UI JSON writer.
        var systemHealthChecks = endpoints.MapHealthChecks("/health/system",
                new Microsoft.AspNetCore.Diagnostics.HealthChecks.HealthCheckOptions
                {
                    AllowCachingResponses = false,
                    Predicate = healthCheck => healthCheck.Tags.Contains(HealthCheckConstants.SystemHealthCheckTagName) &&
                                               (predicate?.Invoke(healthCheck) ?? true),
                    ResponseWriter = global::HealthChecks.UI.Client.UIResponseWriter.WriteHealthCheckUIResponse,
                })
            .RequireHost(options.AllowedHosts);

        var localHealthChecks = endpoints.MapHealthChecks("/health/local", new Microsoft.AspNetCore.Diagnostics.HealthChecks.HealthCheckOptions
            {
                AllowCachingResponses = false,
                Predicate = healthCheck => healthCheck.Tags.Contains(HealthCheckConstants.LocalHealthCheckTagName) &&
                                           (predicate?.Invoke(healthCheck) ?? true),
                ResponseWriter = global::HealthChecks.UI.Client.UIResponseWriter.WriteHealthCheckUIResponse
            })
            .RequireHost(options.AllowedHosts);

        // When a convention is given, it is added to both endpoint builders so they stay
        // configured alike.
        if (convention == null)
        {
            return endpoints;
        }

        systemHealthChecks.Add(convention);
        localHealthChecks.Add(convention);

        return endpoints;
    }

    internal static IHealthChecksBuilder AddCanReadFilesCheck(this IHealthChecksBuilder builder,
        Func<IServiceProvider, string> folderProvider, string? name = null)
    {
        // TryAdd means repeated calls keep a single checker registration.
        builder.Services.AddFileSystemAccessChecker();

        return builder.Add(new HealthCheckRegistration(
            name ?? nameof(CanReadFilesHealthCheck),
            sp =>
            {
                // The folder is listed each time the factory builds the check, so files added
                // later are included; only files directly in the folder are checked.
                string[] files = Directory.GetFiles(folderProvider(sp));
                var fileSystemAccessChecker = sp.GetRequiredService<IFileSystemAccessChecker>();

                return new CanReadFilesHealthCheck(files, fileSystemAccessChecker);
            },
            HealthStatus.Unhealthy,
            new[] { HealthCheckConstants.LocalHealthCheckTagName }));
    }

    internal static IServiceCollection AddFileSystemAccessChecker(this IServiceCollection services)
    {
        services.TryAddTransient<IFileSystemAccessChecker, FileSystemAccessChecker>();
        return services;
    }
}
