/*
 * Branches the pipeline so that only requests whose path equals the vault endpoint, ignoring case,
 * are handled by VaultServerMiddleware; all other requests stay on the main pipeline.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server;

internal static class VaultServerMiddlewareExtensions
{
    public static void UseVaultServer(this IApplicationBuilder builder, PathString endpoint)
        => builder.MapWhen(context => IsVaultRequest(context, endpoint), b => b.UseMiddleware<VaultServerMiddleware>());
    
    /// <summary>
    /// Compares the whole path, so subpaths of the endpoint do not match.
    /// </summary>
    internal static bool IsVaultRequest(HttpContext context, PathString endpoint)
        => context.Request.Path.Equals(endpoint, StringComparison.OrdinalIgnoreCase);
}
