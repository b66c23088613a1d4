/*
 * Startup extension methods that fill the service container for the OAuth server: configuration
 * objects, IdentityServer with its stores and validators, cookie and Windows authentication,
 * localization, certificate checks and named HTTP clients for the Innovator server. Two results
 * must flow between calls: the ServerConfiguration returned by AddConfigs feeds AddIdentityServer,
 * and the ApplicationRequestProvider returned by AddApplicationRequestProvider feeds
 * AddInnovatorHttpClients. Methods using TryAdd and the store checks in AddIdentityServer leave
 * earlier registrations in place, so overrides must be registered before these calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Aras.Net;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using ApiResource = IdentityServer4.Models.ApiResource;
using ApiScope = IdentityServer4.Models.Scope;
using Client = IdentityServer4.Models.Client;
using IdentityResource = IdentityServer4.Models.IdentityResource;
using Secret = IdentityServer4.Models.Secret;

namespace Aras.OAuth.Server
{
    internal static class ServiceCollectionExtensions
    {
        internal static ServerConfiguration AddConfigs(
            this IServiceCollection services,
            IConfiguration configuration,
            string configPath)
        {
            // The XML file at configPath is probed once for an "oauth" section, and the resulting
            // reader is shared by the client and server steps.
            var oauthXmlSectionExists = Configuration.Utils.TryInitializeConfigurationReader(configPath, "oauth", out Configuration.IConfigurationReader configurationReader);

            AddClientConfiguration(services, configuration, configurationReader, oauthXmlSectionExists);
            var serverConfiguration = AddServerConfiguration(services, configuration, configurationReader, oauthXmlSectionExists);

            // Application configuration is always read from configPath, whether or not the oauth
            // section exists.
            AddAppConfiguration(services, configPath);

            return serverConfiguration;
        }

        private static void AddClientConfiguration(IServiceCollection services, IConfiguration configuration, Configuration.IConfigurationReader configurationReader, bool oauthXmlSectionExists)
        {
            // The flag is tested first, so the reader's properties are only read when the section
            // was found. XML configuration takes precedence. Configuration is taken from the
            // "OAuthClient" section of IConfiguration when the section is missing, has no client
            // part, or yields null.
            var clientConfiguration = oauthXmlSectionExists && configurationReader.HasClientConfiguration
                ? configurationReader.GetClientConfiguration()
                : null;

            if (clientConfiguration != null)
            {
                services.AddSingleton(clientConfiguration);
            }
            else
            {
                services.AddOAuthClientConfiguration("OAuthClient", configuration);
            }
        }

        private static ServerConfiguration AddServerConfiguration(IServiceCollection services, IConfiguration configuration, Configuration.IConfigurationReader configurationReader, bool oauthXmlSectionExists)
        {
            var serverConfiguration = oauthXmlSectionExists && configurationReader.HasServerConfiguration
                ? configurationReader.GetServerConfiguration()
                : null;

            if (serverConfiguration != null)
            {
                services.AddSingleton(serverConfiguration);
            }
            else
            {
                // The fallback's returned object replaces the null, so the caller gets whatever
                // was registered.
                serverConfiguration = services.AddOAuthServerConfiguration("OAuthServer", configuration);
            }
            return serverConfiguration;
        }

        private static void AddAppConfiguration(IServiceCollection services, string configPath)
        {
            var configurationReader = new AppConfigurationReader(configPath);
            AppConfiguration appConfiguration = configurationReader.GetAppConfiguration();
            services.AddSingleton(appConfiguration);
        }

        internal static IServiceCollection AddOAuthServices(this IServiceCollection services)
        {
            // Transient registration creates a new generator on every resolution.
            return services.AddTransient<IImpersonateTokenGenerator, PerRequestImpersonateTokenGenerator>();
        }

        internal static IServiceCollection AddControllerServices(this IServiceCollection services)
        {
            return services
                .AddTransient<IUserPreferencesStore, UserPreferencesStore>()
                .AddTransient<ILoginViewModelBuilder, LoginViewModelBuilder>()
                .AddTransient<IErrorViewModelBuilder, ErrorViewModelBuilder>()
                .AddTransient<IErrorDispatcher, ErrorDispatcher>();
        }

        internal static IServiceCollection AddLocalizationServices(this IServiceCollection services)
        {
            // The dictionary is a singleton, so every consumer that requests this exact generic
            // type shares one instance, even though the services around it are transient.
            return services
                .AddSingleton<ConcurrentDictionary<string, IList<LocalizedResourceData>>>()
                .AddTransient<IResourceManager, XmlResourceManager>()
                .AddTransient<Microsoft.Extensions.Localization.IStringLocalizerFactory, XmlStringLocalizerFactory>();
        }

        internal static IServiceCollection AddCertificatesValidationServices(this IServiceCollection services)
        {
            // TryAddTransient does nothing when the interface is already registered, so an
            // implementation registered earlier wins.
            services.TryAddTransient<ICertificatesLifetimeValidator, CertificatesLifetimeValidator>();
            services.TryAddTransient<ICertificateLifetimeValidator, CertificateLifetimeValidator>();

            return services;
        }

        internal static ApplicationRequestProvider AddApplicationRequestProvider(this IServiceCollection services, string configPath)
        {
            var configManager = new ConfigurationManagerWrapper(configPath);

            // The shared Instance is configured before registration, so the DI singleton and the
            // returned object are the same, already configured provider.
            var applicationRequestProvider = ApplicationRequestProvider.Instance;
            applicationRequestProvider.UseConfig(configManager);
            services.AddSingleton(applicationRequestProvider);

            return applicationRequestProvider;
        }

        internal static IServiceCollection AddInnovatorHttpClients(this IServiceCollection services, ApplicationRequestProvider applicationRequestProvider)
        {
            // The handler factory runs whenever the client factory builds a new primary handler.
            // The provider receives a factory for a default handler and returns the handler
            // actually used. With UseCookies off, the pooled handler keeps no cookie container
            // that would carry cookies from one request to the next.
            services
                .AddHttpClient("InnovatorServerAuthenticate")
                .ConfigurePrimaryHttpMessageHandler(() => applicationRequestProvider.GetHttpMessageHandler(() => new SocketsHttpHandler {UseCookies = false}));

            services
                .AddHttpClient("InnovatorServerDbList")
                .ConfigurePrimaryHttpMessageHandler(() => applicationRequestProvider.GetHttpMessageHandler(() => new SocketsHttpHandler {UseCookies = false}));

            return services;
        }

        internal static IServiceCollection AddIdentityServer(
            this IServiceCollection services,
            ServerConfiguration serverConfiguration)
        {
            // CookieLifetime is read in seconds, so 3600 gives one hour. Sliding expiration is the
            // inverse of the absolute flag.
            var identityServerBuilder = services
                .AddIdentityServer(options =>
                {
                    options.IssuerUri = serverConfiguration.ServerId;
                    options.Authentication = new IdentityServer4.Configuration.AuthenticationOptions
                    {
                        CheckSessionCookieName = serverConfiguration.AuthenticationCookie.CheckSessionCookieName,
                        CookieLifetime = TimeSpan.FromSeconds(serverConfiguration.AuthenticationCookie.CookieLifetime),
                        CookieSlidingExpiration = !serverConfiguration.AuthenticationCookie.CookieAbsoluteExpiration
                    };
                    options.InputLengthRestrictions.UserName = 128;  // The UserName length in Innovator is 128, so we should allow no more than it
                })
                .AddSigningCredential(serverConfiguration.SigningCertificate, "RS256")
                .AddJwtBearerClientAuthentication()
                .AddExtensionGrantValidator<ImpersonateGrantValidator>()
                .AddCustomAuthorizeRequestValidator<CustomAuthorizeRequestValidator>();

            // Scopes and API resources are both built from the same configured scope list. These
            // enumerables are what the in-memory resource store reads.
            services.AddSingleton<IEnumerable<ApiScope>>(new ApiScopes(serverConfiguration.Scopes));
            services.AddSingleton<IEnumerable<ApiResource>>(new ApiResources(serverConfiguration.Scopes));
            services.AddSingleton<IEnumerable<IdentityResource>>(new IdentityResources());

            // The in-memory store is added only if no IResourceStore was registered before this
            // call, so a custom store must be registered earlier.
            if (!services.Any(service => service.ServiceType == typeof(IdentityServer4.Stores.IResourceStore)))
            {
                identityServerBuilder.AddResourceStore<IdentityServer4.Stores.InMemoryResourcesStore>();
            }

            var clients = new Clients(serverConfiguration.ClientRegistries);

            // With a custom IClientStore already present, the built clients are still exposed as
            // IEnumerable<Client> instead of an in-memory store.
            if (!services.Any(service => service.ServiceType == typeof(IdentityServer4.Stores.IClientStore)))
            {
                identityServerBuilder.AddInMemoryClients(clients);
            }
            else
            {
                services.AddSingleton<IEnumerable<Client>>(clients);
            }

            // Replace removes the first existing ISecretValidator registration and adds this one.
            // It must therefore run after AddIdentityServer has added its own validators.
            services.Replace(ServiceDescriptor.Transient<IdentityServer4.Validation.ISecretValidator, IdentityServerServices.PrivateKeyJwtSecretValidator>());

            // TryAddEnumerable skips the add when this implementation is already registered for
            // the service, so repeated calls do not apply the post-configuration twice.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<IdentityServer4.Configuration.IdentityServerOptions>, IdentityServerPostConfigureOptions>());

            return services;
        }

        /// <summary>
        /// Both the in-process (IISServerOptions) and out-of-process (IISOptions) IIS option types
        /// get the same settings. Turning AutomaticAuthentication off keeps the Windows identity
        /// from becoming the request user unless that scheme is used explicitly.
        /// </summary>
        internal static IServiceCollection AddWindowsAuthenticationHandler(this IServiceCollection services)
        {
            services.Configure<IISServerOptions>(options =>
            {
                SetForwardWindowsAuthentication(options);
                options.AutomaticAuthentication = false;
            });
            services.Configure<IISOptions>(options =>
            {
                SetForwardWindowsAuthentication(options);
                options.AutomaticAuthentication = false;
            });

            return services;
        }

        /// <summary>
        /// The property is non-public, so it is set through reflection. The runtime options type
        /// must declare it, otherwise property is null and SetValue throws.
        /// </summary>
        private static void SetForwardWindowsAuthentication(object options)
        {
            var property = options.GetType().GetProperty("ForwardWindowsAuthentication", BindingFlags.NonPublic | BindingFlags.Instance);
            property.SetValue(options, true);
        }

        internal static IServiceCollection AddInfrastructureServices(this IServiceCollection services)
        {
            // Both validators use TryAdd, so implementations registered earlier take precedence.
            services.TryAddTransient<Infrastructure.IInnovatorUserNameValidator, InnovatorUserNameValidator>();
            services.TryAddTransient<Infrastructure.IInnovatorUserCredentialsValidator, InnovatorUserCredentialsValidator>();

            return services
                .AddSingleton<ConcurrentDictionary<string, PasswordHashAlgorithm>>()
                .AddTransient<IdentityServer4.Validation.IResourceOwnerPasswordValidator, ResourceOwnerPasswordValidator>()
                .AddTransient<HttpServerConnectionProvider>()
                .AddSingleton<IdentityServer4.Services.ICache<Aras.IOM.IServerConnection>, ServerConnectionCache>()
                .AddTransient<Infrastructure.IServerConnectionProvider>(provider =>
                    new CachingServerConnectionProvider(
                        provider.GetService<HttpServerConnectionProvider>(),
                        provider.GetService<IdentityServer4.Services.ICache<Aras.IOM.IServerConnection>>(),
                        provider.GetService<ILogger<CachingServerConnectionProvider>>()
                    ))
                .AddTransient<ExternalUserMapper>()
                ;
        }

        internal static IServiceCollection AddInnovatorServices(this IServiceCollection services)
        {
            return services
                .AddTransient<IInnovatorResponseValidator, InnovatorResponseValidator>()
                .AddTransient<IAuthenticateService, AuthenticateService>()
                .AddTransient<IDbListResponseParser, DbListResponseParser>()
                .AddTransient<IDbListProvider, DbListProvider>();
        }

        internal static IServiceCollection AddStandardProtocolInfoProvider(this IServiceCollection services)
        {
            services.TryAddSingleton<Infrastructure.IProtocolInfoProvider, StandardProtocolInfoProvider>();

            return services;
        }

        internal static IServiceCollection AddCookieAuthentication(
            this IServiceCollection services,
            IConfiguration configuration,
            string cookieName,
            string externalCookieName)
        {
            // cookieName becomes the default authentication scheme. A second cookie handler is
            // registered under externalCookieName.
            services.AddAuthentication(cookieName)
                .AddCookie(cookieName)
                .AddCookie(externalCookieName);

            // A post-configure of CookieAuthenticationOptions runs for every named instance, so
            // both cookie schemes pass through it.
            services.AddSingleton<IPostConfigureOptions<CookieAuthenticationOptions>, AuthenticationCookiePostConfigureOptions>();

            // The scheme names are written into configuration, so code reading these keys later
            // sees the names chosen here.
            configuration["Aras.OAuth.CookieName"] = cookieName;
            configuration["Aras.OAuth.ExternalCookieName"] = externalCookieName;

            return services;
        }
    }
}
