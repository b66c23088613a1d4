/*
 * Service registration helpers used during startup: SOAP pipeline pieces, OAuth client and token
 * validation, the application request provider, route constraints and option bindings. OAuth setup
 * prefers objects read explicitly from the InnovatorServer config file and otherwise binds
 * configuration sections. Both token validation paths end in the same options type, built by
 * GetTokenValidationOptions.
 */
using System;
using System.Configuration;
using Aras.Net;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Aras.Server.Configuration;
using Aras.Server.RouteConstraints;
using Aras.Server.Services;
using Aras.Server.Utils;
using Aras.Server.WebServices;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SoapCore;
using SoapCore.Extensibility;
using AuthenticationOptions = Aras.Server.Configuration.AuthenticationOptions;
using RequiredScope = Aras.OAuth.TokenValidation.RequiredScope;

namespace Aras.Server
{
    internal static class IServiceCollectionExtensions
    {
        internal static IServiceCollection AddSoapCoreDependencies(this IServiceCollection services)
        {
            services.AddTransient<SoapCore.Extensibility.IOperationInvoker, FilteredSoapOperationInvoker>();
            services.AddSoapMessageInspector((IMessageInspector)new ConflictDetectionMessageInspector());
            // The returned string becomes the SOAP fault text, with a generic message handed over
            // as the fallback.
            services.AddSoapExceptionTransformer(exception =>
                ExceptionHelper.FlattenMessages(exception, 
                    "Server was unable to process request."));

            return services;
        }
        
        internal static IServiceCollection AddOAuthServices(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            // The client configuration is registered first, so if it throws, token validation is
            // never added; a failure from either surfaces as a ConfigurationErrorsException
            // carrying the original as its inner exception.
            try
            {
                AddOAuthClientConfiguration(services, configPath, configuration);
                AddTokenValidation(services, configPath, configuration);
                
            }
            catch (Exception e)
            {
                throw new ConfigurationErrorsException("Failed to install token validation or OAuth client for Innovator", e);
            }
            
            return services;
        }

        internal static IServiceCollection AddOAuthClientConfiguration(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            // Previously ClientConfiguration type could be configured explicitly instead of using server configuration template
            var clientConfiguration = Configuration.ConfigurationProvider.GetOAuthClientConfiguration(configPath);

            // An explicit client configuration found in the config file is registered as is, and
            // the OAuthClient section is then ignored.
            if (clientConfiguration is not null)
            {
                return services.AddSingleton(clientConfiguration);
            }

            // Fully qualified because an unqualified call with these arguments would bind to this
            // same method and recurse.
            return Aras.OAuth.Configuration.ServiceCollectionExtensions.AddOAuthClientConfiguration(services, "OAuthClient", configuration);
        }
        
        internal static IServiceCollection AddTokenValidation(this IServiceCollection services, string configPath, IConfiguration configuration)
        {
            // Previously TokenValidationConfiguration type could be configured explicitly instead of using server configuration template
            var tokenValidationConfiguration = Configuration.ConfigurationProvider.GetTokenValidationConfiguration(configPath);

            // Without an explicit configuration, both the configuration and the options are left
            // to the container: the options are built on first resolution from whatever
            // TokenValidationConfiguration the TokenValidation section produced.
            if (tokenValidationConfiguration is null)
            {
                services.AddTokenValidationConfiguration("TokenValidation", configuration);
                services.AddSingleton(serviceProvider =>
                {
                    // This local is the resolved TokenValidationConfiguration, shadowing the
                    // IConfiguration parameter.
                    var configuration = serviceProvider.GetRequiredService<TokenValidationConfiguration>();

                    var options = GetTokenValidationOptions(configuration);
                    return options;
                });
                
                services.AddTokenValidation();
                return services;
            }

            // With an explicit configuration the options are built once, right now, and registered
            // as an instance.
            var tvOptions = GetTokenValidationOptions(tokenValidationConfiguration);
        
            services.AddSingleton(tvOptions);
            services.AddTokenValidation();

            return services;
        }
        
        internal static IServiceCollection AddApplicationRequestProvider(this IServiceCollection services, string configPath)
        {
            // The new provider is registered for injection while the static Instance is pointed at
            // the same config wrapper, so both read one file.
            var configManager = new ConfigurationManagerWrapper(configPath);
            var provider = new ApplicationRequestProvider(configManager);
            ApplicationRequestProvider.Instance.UseConfig(configManager);

            services.AddSingleton(provider);
            return services;
        }

        /// <summary>
        /// Add custom route constraints
        /// </summary>
        internal static IServiceCollection AddRouteConstraints(this IServiceCollection services) =>
            services.Configure<RouteOptions>(options =>
            {
                // Makes {id:digits} and {name:denySpaces} usable in route templates; Add throws if
                // either name is already mapped when the options are built.
                options.ConstraintMap.Add("digits", typeof(DigitsRouteConstraint));
                options.ConstraintMap.Add("denySpaces", typeof(DenySpacesRouteConstraint));
            });

        /// <summary>
        /// Configure Authentication API
        /// </summary>
        internal static void AddAuthenticationOptions(this IServiceCollection services, IConfiguration configuration)
        {
            configuration.Bind(new AuthenticationOptions());
            // Binds the configuration root, not a section, so AuthenticationOptions properties
            // match top-level keys.
            services.Configure<AuthenticationOptions>(configuration);
        }

        /// <summary>
        /// Configure Active Users Management
        /// </summary>
        internal static void AddActiveUsersManagementOptions(this IServiceCollection services, IConfiguration configuration)
        {
            // A missing section leaves ActiveUsersManagementOptions at its defaults.
            services.Configure<ActiveUsersManagementOptions>(configuration.GetSection("ActiveUsersManagement"));
        }

        private static Aras.OAuth.TokenValidation.TokenValidationOptions GetTokenValidationOptions(Aras.OAuth.Configuration.TokenValidationConfiguration tokenValidationConfiguration)
        {
            // The Authenticate scope is tied to the /Authenticate.aspx path, while the Innovator
            // scope carries no path.
            var requiredScopes = new[]
            {
                new RequiredScope("InnovatorServer:Authenticate", path: "/Authenticate.aspx"),
                new RequiredScope("Innovator"),
            };
            // CacheConfiguration must be non-null, since it is dereferenced without a check.
            var cacheConfiguration = tokenValidationConfiguration.CacheConfiguration;

            var tvOptions = new Aras.OAuth.TokenValidation.TokenValidationOptions
            {
                Issuer = tokenValidationConfiguration.ServerId,
                SigningCertificate = tokenValidationConfiguration.Certificate,
                RequiredScopes = requiredScopes,
                EnableCache = cacheConfiguration.Enabled,
                CacheDuration = cacheConfiguration.Duration,
                ClockSkew = tokenValidationConfiguration.ClockSkew
            };

            return tvOptions;
        }
    }
}
