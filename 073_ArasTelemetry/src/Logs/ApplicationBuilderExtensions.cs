/*
 * Adds SessionIdLoggingMiddleware to the ASP.NET Core request pipeline through an
 * IApplicationBuilder extension method.
 */
using Microsoft.AspNetCore.Builder;

namespace Aras.Telemetry.Logs;

internal static class ApplicationBuilderExtensions
{
    internal static IApplicationBuilder UseSessionIdLogging(this IApplicationBuilder applicationBuilder)
    {
        return applicationBuilder.UseMiddleware<SessionIdLoggingMiddleware>();
    }
}
