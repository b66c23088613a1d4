/*
 * Registers OAuth client settings and token validation for the Vault. For each of the two, it
 * first tries the XML "oauth" configuration at configPath. If that reader fails or lacks the
 * section, it falls back to the named section of the supplied IConfiguration. Token validation
 * options are built lazily from whichever source was chosen and always require the "Innovator"
 * scope.
 */
using System;
using System.Configuration;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using RequiredScope = Aras.OAuth.TokenValidation.RequiredScope;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Vault.Server
{
    internal static class OAuthServiceCollectionExtensions
    {
        internal static IServiceCollection AddOAuthServices(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            try
            {
                services.AddOAuthClientConfiguration(configPath, configuration);
                services.AddTokenValidation(configPath, configuration);
            }
            catch (Exception ex)
            {
                // Any failure from either registration is wrapped, so startup reports one
                // configuration error with the cause attached.
                throw new ConfigurationErrorsException("Failed to install token validation or OAuth client for Vault", ex);
            }

            return services;
        }

        internal static IServiceCollection AddOAuthClientConfiguration(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            ClientConfiguration clientConfiguration = TryGetXmlOAuthClientConfiguration(configPath);
            if (clientConfiguration is null)
            {
                // Fallback: the "OAuthClient" section of the IConfiguration is used.
                return Aras.OAuth.Configuration.ServiceCollectionExtensions.AddOAuthClientConfiguration(services, "OAuthClient", configuration);
            }

            return services.AddSingleton(clientConfiguration);
        }

        internal static IServiceCollection AddTokenValidation(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            TokenValidationConfiguration xmlConfiguration = TryGetXmlTokenValidationConfiguration(configPath);
            if (xmlConfiguration is null)
            {
                // The IConfiguration-based configuration is registered only when the XML source is
                // missing. The factory below then resolves it from the container.
                services.AddTokenValidationConfiguration("TokenValidation", configuration);
            }

            // The options are created on first resolution, not here. With no XML configuration,
            // that is when a missing or invalid "TokenValidation" section would surface.
            services.AddSingleton(serviceProvider => GetTokenValidationOptions(xmlConfiguration ?? serviceProvider.GetRequiredService<TokenValidationConfiguration>()))
                .AddTokenValidation();
            return services;
        }

        private static ClientConfiguration TryGetXmlOAuthClientConfiguration(string configPath)
        {
            bool success = Aras.OAuth.Configuration.Utils.TryInitializeConfigurationReader(configPath, "oauth", out IConfigurationReader reader);
            if (!success || !reader.HasClientConfiguration)
            {
                return null;
            }

            return reader.GetClientConfiguration();
        }

        private static TokenValidationConfiguration TryGetXmlTokenValidationConfiguration(string configPath)
        {
            // The reader is initialised again rather than shared with the client lookup, so each
            // lookup succeeds or fails on its own.
            bool success = Aras.OAuth.Configuration.Utils.TryInitializeConfigurationReader(configPath, "oauth", out IConfigurationReader reader);
            if (!success || !reader.HasTokenValidationConfiguration)
            {
                return null;
            }

            return reader.GetTokenValidationConfiguration();
        }

        private static TokenValidationOptions GetTokenValidationOptions(TokenValidationConfiguration tokenValidationConfiguration)
        {
            // Every validated token must carry the "Innovator" scope.
            var requiredScopes = new[]
                {
                    new RequiredScope("Innovator", null, null)
                };

            CacheConfiguration cacheConfiguration = tokenValidationConfiguration.CacheConfiguration;

            return new TokenValidationOptions
            {
                Issuer = tokenValidationConfiguration.ServerId,
                SigningCertificate = tokenValidationConfiguration.Certificate,
                RequiredScopes = requiredScopes,
                EnableCache = cacheConfiguration.Enabled,
                CacheDuration = cacheConfiguration.Duration,
                ClockSkew = tokenValidationConfiguration.ClockSkew
            };
        }
    }
}
