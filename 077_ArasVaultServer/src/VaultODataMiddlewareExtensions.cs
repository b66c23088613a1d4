/*
 * Registers the OData middleware as scoped, so each request scope gets its own instance and its
 * own per-request vault server field.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Vault.Server
{
    internal static class VaultODataMiddlewareExtensions
    {
		//For Microsoft.Extensions.DI
		public static IServiceCollection AddVaultODataServer(this IServiceCollection services)
        {
            return services.AddScoped<VaultODataMiddleware>();
        }
    }
}
