/*
 * Builds the token validation pipeline after rejecting missing options, issuer or signing
 * certificate. The middleware order is ReadTokenMiddleware, the authentication handler,
 * ValidateTokenMiddleware (with or without a result cache), then
 * PreserveTokenValidationInfoMiddleware. RequiredScopeMiddleware comes last and reads the
 * validation info that the earlier stages leave in Items.
 */
using System;
using System.Linq;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

using Aras.OAuth.TokenValidation.ScopeValidation;

namespace Aras.OAuth.TokenValidation
{
    internal static class TokenValidationAppBuilderExtensions
    {
        internal static IApplicationBuilder UseTokenValidation(this IApplicationBuilder app, TokenValidationOptions options)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (string.IsNullOrEmpty(options.Issuer))
            {
                throw new ArgumentException("Require Issuer option");
            }

            if (options.SigningCertificate == null)
            {
                throw new ArgumentException("Require SigningCertificate option");
            }

            // This writes back into the caller's options, so later readers of RequiredScopes see
            // an empty sequence instead of null.
            options.RequiredScopes = options.RequiredScopes ?? Enumerable.Empty<RequiredScope>();

            app.UseMiddleware<ReadTokenMiddleware>();
            app.UseAuthentication();

            IAuthenticateResultCache? authenticateResultCache = null;
            // GetRequiredService throws unless IMemoryCache is registered; AddTokenValidation
            // registers it.
            if (options.EnableCache)
            {
                IMemoryCache cache = app.ApplicationServices.GetRequiredService<IMemoryCache>();
                authenticateResultCache = new AuthenticateResultCache(options.CacheDuration, options.ClockSkew, cache, new SystemClock());
            }

            // The cache is given to the middleware constructor only when caching is enabled.
            if (authenticateResultCache != null)
            {
                app.UseMiddleware<ValidateTokenMiddleware>(authenticateResultCache);
            }
            else
            {
                app.UseMiddleware<ValidateTokenMiddleware>();
            }

            app.UseMiddleware<PreserveTokenValidationInfoMiddleware>();
            // With no configured rules, RequiredScopeMiddleware is not added at all, so endpoint
            // RequiredScopes attributes are not enforced either.
            if (options.RequiredScopes.Any())
            {
                var requiredScopesMiddlewareOptions = new RequiredScopeMiddlewareOptions
                {
                    RequiredScopes = options.RequiredScopes
                };

                app.UseMiddleware<RequiredScopeMiddleware>(requiredScopesMiddlewareOptions);
            }

            return app;
        }
    }
}
