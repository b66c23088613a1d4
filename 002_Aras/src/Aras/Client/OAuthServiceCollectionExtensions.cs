/*
 * Turns the OAuth settings in the given config file into token validation for the client server.
 * The "oauth.clientserver" section is read into a TokenValidationConfiguration and mapped onto
 * TokenValidationOptions. Those options are registered as a singleton before AddTokenValidation is
 * called. Reading, mapping and registration all run inside one try block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Client
{
    /// <summary>
    /// Provides extension methods for the OAuth configuration.
    /// </summary>
    internal static class OAuthServiceCollectionExtensions
    {
        /// <summary>
        /// Registers OAUth configuration services for the client server.
        /// </summary>
        /// <param name="services">The collection of services.</param>
        /// <param name="configPath">Path to OAuthServerAppSettings.config</param>
        internal static IServiceCollection AddOAuthServices(this IServiceCollection services, string configPath)
        {
            try
            {
                var tokenValidationConfig = GetTokenValidationConfiguration(configPath);
                var tokenValidationOptions = GetTokenValidationOptions(tokenValidationConfig);

                services.AddSingleton(tokenValidationOptions);

                services.AddTokenValidation();
            }
            catch(Exception ex)
            {
                // Any exception thrown while reading, mapping or registering surfaces as one
                // ConfigurationErrorsException, with the original kept as its inner exception, so
                // startup reports a single configuration error.
                throw new ConfigurationErrorsException("Failed to install token validation for Client", ex);
            }

            return services;
        }

        private static TokenValidationConfiguration GetTokenValidationConfiguration(string configPath)
        {
            IConfigurationReader configReader = new ConfigurationReader(configPath, "oauth.clientserver");
            var config = configReader.GetTokenValidationConfiguration();

            return config;
        }

        private static TokenValidationOptions GetTokenValidationOptions(TokenValidationConfiguration tokenValidationConfiguration)
        {
            // Tokens must carry the single scope "Innovator"; the other two constructor arguments
            // are passed as null.
            IEnumerable<OAuth.TokenValidation.RequiredScope> requiredScopes = new OAuth.TokenValidation.RequiredScope[] { new OAuth.TokenValidation.RequiredScope("Innovator", null, null) };
            // Dereferenced without a check, so a configuration whose CacheConfiguration is null
            // throws here and is then wrapped by the catch in AddOAuthServices.
            CacheConfiguration cacheConfig = tokenValidationConfiguration.CacheConfiguration;

            return new TokenValidationOptions
            {
                Issuer = tokenValidationConfiguration.ServerId,
                SigningCertificate = tokenValidationConfiguration.Certificate,
                RequiredScopes = requiredScopes,
                EnableCache = cacheConfig.Enabled,
                CacheDuration = cacheConfig.Duration,
                ClockSkew = tokenValidationConfiguration.ClockSkew
            };
        }
    }
}
