/*
 * Prepares the request pipeline for OAuth token validation. It clears the process-wide inbound
 * claim-type map first, then delegates to the library's own token-validation middleware
 * registration.
 */
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Builder;
using System.IdentityModel.Tokens.Jwt;

namespace Aras.Vault.Server
{
    internal static class ApplicationBuilderExtensions
    {
        internal static IApplicationBuilder UseTokenValidation(this IApplicationBuilder appBuilder, TokenValidationOptions options)
        {
            // The handler's map is static, so clearing it affects every JWT handler in the
            // process: claim names stay as they appear in the token instead of being renamed. It
            // must run before any token is read.
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
            return TokenValidationAppBuilderExtensions.UseTokenValidation(appBuilder, options);
        }
    }
}
