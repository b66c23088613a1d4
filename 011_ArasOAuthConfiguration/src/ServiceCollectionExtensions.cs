/*
 * Registers OAuth configuration objects built from Microsoft.Extensions.Configuration sections,
 * producing the same configuration types that ConfigurationReader builds. Client and
 * token-validation settings go through the options system, so binding and post-configuration
 * happen when their configuration singleton is first resolved. Server settings are bound and
 * post-configured immediately during registration, and the finished ServerConfiguration is both
 * registered and returned. The two options-based methods share a single
 * CertificateDescriptorValidator registration.
 */
using Aras.OAuth.Configuration.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Provides extension methods for the <see cref="IServiceCollection"/> interface.
    /// </summary>
    internal static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <see cref="OAuthClient"/> configuration
        /// </summary>
        /// <param name="services">A <see cref="IServiceCollection"/>.</param>
        /// <param name="sectionName">A configuration section name.</param>
        /// <param name="configuration">An <see cref="IConfiguration"/> instance.</param>
        public static IServiceCollection AddOAuthClientConfiguration(
            this IServiceCollection services,
            string sectionName,
            IConfiguration configuration)
        {
            services.Configure<OAuthClient>(configuration.GetSection(sectionName));

            // TryAddEnumerable skips the add when this exact service and implementation pair is
            // already registered, so calling both Add methods leaves a single certificate
            // validator.
            services.TryAddEnumerable(
                ServiceDescriptor.Singleton<IOptionsValidator<CertificateDescriptor>, CertificateDescriptorValidator>());
            services.AddSingleton<IOptionsValidator<OAuthClient>, OAuthClientValidator>();
            // IPostConfigureOptions runs when IOptions<OAuthClient>.Value is first read, which
            // happens inside the factory below.
            services.AddSingleton<IPostConfigureOptions<OAuthClient>, OAuthClientPostConfigureOptions>();

            // The factory runs once, on first resolution of ClientConfiguration. Only the
            // jwt-bearer URN secret type becomes a CertificateSecret; any other type gives a null
            // secret. Audience fills the slot that ConfigurationReader fills with ServerId, and a
            // missing ServerLocation yields a null URL.
            services.AddSingleton(serviceProvider =>
            {
                var options = serviceProvider.GetRequiredService<IOptions<OAuthClient>>().Value;

                BaseSecret certificateSecret = null;
                if (options.Secret != null && options.Secret.Type == "urn:ietf:params:oauth:client-assertion-type:jwt-bearer")
                {
                    certificateSecret = new CertificateSecret(
                        options.Secret.CertificateObject, 
                        options.Secret.AssertionLifetime);
                }

                return new ClientConfiguration(
                    options.Audience,
                    options.ClientId,
                    certificateSecret,
                    options.ServerLocation?.Url);
            });

            return services;
        }

        /// <summary>
        /// Registers <see cref="TokenValidationConfiguration"/> configuration
        /// </summary>
        /// <param name="services">A <see cref="IServiceCollection"/>.</param>
        /// <param name="sectionName">A configuration section name.</param>
        /// <param name="configuration">An <see cref="IConfiguration"/> instance.</param>
        public static IServiceCollection AddTokenValidationConfiguration(
            this IServiceCollection services,
            string sectionName,
            IConfiguration configuration)
        {
            services.Configure<TokenValidation>(configuration.GetSection(sectionName));

            services.AddSingleton<IOptionsValidator<TokenValidation>, TokenValidationOptionsValidator>();
            services.AddSingleton<IPostConfigureOptions<TokenValidation>, TokenValidationPostConfigureOptions>();
            services.TryAddEnumerable(
                ServiceDescriptor.Singleton<IOptionsValidator<CertificateDescriptor>, CertificateDescriptorValidator>());

            services.AddSingleton(serviceProvider =>
            {
                var options = serviceProvider.GetRequiredService<IOptions<TokenValidation>>().Value;
                // Cache.Duration is read as seconds, so 300 becomes five minutes.
                var cacheConfiguration = new CacheConfiguration(
                    options.Cache.Enabled,
                    TimeSpan.FromSeconds(options.Cache.Duration));
                // Deferred Select: each enumeration of RequiredScopes creates new RequiredScope
                // objects.
                var requiredScopes = options.RequiredScopes.Select(scope => new RequiredScope(
                    scope.Name,
                    scope.OnUrl,
                    scope.OnSoapAction));
                return new TokenValidationConfiguration(
                    options.IssuerUri,
                    requiredScopes,
                    options.CertificateObject,
                    cacheConfiguration,
                    options.ClockSkew);
            });

            return services;
        }

        /// <summary>
        /// Unlike the other two methods, this one reads the section immediately. Configuration must
        /// be complete at registration time, and any error thrown by post-configuration surfaces
        /// from this call.
        /// </summary>
        public static ServerConfiguration AddOAuthServerConfiguration(
            this IServiceCollection services,
            string sectionName,
            IConfiguration configuration)
        {
            var oAuthServer = new OAuthServer();
            configuration.GetSection(sectionName).Bind(oAuthServer);

            var oAuthServerPostConfigureOptions = new OAuthServerPostConfigureOptions(
                new OAuthServerValidator(new CertificateDescriptorValidator()));
            // PostConfigure is called directly rather than through the options system, with an
            // OAuthServerValidator built over a new CertificateDescriptorValidator.
            oAuthServerPostConfigureOptions.PostConfigure("name", oAuthServer);

            var authenticationCookie = new AuthenticationCookie(
                oAuthServer.AuthenticationCookie.CookieName,
                oAuthServer.AuthenticationCookie.CookieLifetime,
                oAuthServer.AuthenticationCookie.CookieAbsoluteExpiration);
            // Clients is mapped with a deferred Select, so GetClientRegistry runs again on each
            // enumeration of ClientRegistries.
            var serverConfiguration = new ServerConfiguration(
                oAuthServer.IssuerUri,
                oAuthServer.Clients.Select(client => GetClientRegistry(client)),
                oAuthServer.Scopes,
                authenticationCookie,
                oAuthServer.CertificateObject);

            // The same instance is registered and returned, so the caller and every later
            // resolution share it.
            services.AddSingleton(serverConfiguration);

            return serverConfiguration;
        }

        /// <summary>
        /// Maps one bound client to a ClientRegistry. Unlike ConfigurationReader, it passes a fixed
        /// 300 for the assertion lifetime instead of reading it. It keeps only jwt-bearer URN
        /// secrets, each without an assertion lifetime.
        /// </summary>
        private static ClientRegistry GetClientRegistry(Client client)
        {
            var tokenLifetime = new TokenLifetime(
                client.TokenLifetime.AccessTokenLifetime,
                300,
                client.TokenLifetime.IdentityTokenLifetime,
                client.TokenLifetime.AuthorizationCodeLifetime,
                client.TokenLifetime.RefreshTokenAbsoluteLifetime,
                client.TokenLifetime.RefreshTokenSlidingLifetime,
                client.TokenLifetime.RefreshTokenAbsoluteExpiration,
                client.TokenLifetime.RefreshTokenOneTimeOnly);

            var secrets = new List<BaseSecret>();
            foreach (var secret in client.Secrets)
            {
                if (secret.Type == "urn:ietf:params:oauth:client-assertion-type:jwt-bearer")
                {
                    secrets.Add(new CertificateSecret(secret.CertificateObject));
                }
            }

            return new ClientRegistry(
                client.ClientId,
                client.Enabled,
                tokenLifetime,
                secrets,
                client.AllowedScopes,
                client.AllowedGrantTypes,
                client.AllowedCorsOrigins,
                client.RedirectUris,
                client.PostLogoutRedirectUris,
                client.FrontChannelLogoutUri,
                client.BackChannelLogoutUri,
                client.RequirePKCE);
        }
    }
}
