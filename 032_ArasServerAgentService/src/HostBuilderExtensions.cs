/*
 * IHostBuilder extensions that each register one part of the agent with dependency injection. The
 * parts are the server connection pool and discovery document, HTTPS certificate password
 * decryption, OAuth client, token validation, replication, jobs and conversion. Each returns the
 * same builder so the calls can be chained. The methods taking a config path read that file inside
 * ConfigureServices, so reading errors surface while the host is built.
 */
using System.Net.Http;
using System.Runtime.Caching;
using Aras.Cryptography;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Aras.Server.Agent.Jobs;
using Aras.Server.Agent.Jobs.Infrastructure;
using Aras.ConversionFramework.Processing;
using Aras.ConversionFramework.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Aras.IOM.OAuth;
using RequiredScope = Aras.OAuth.TokenValidation.RequiredScope;

namespace Aras.Server.Agent.Service
{
    internal static class HostBuilderExtensions
    {
        private const string HttpsCertificatePasswordConfigurationKey = "Kestrel:Endpoints:HTTPS:Certificate:Password";

        internal static IHostBuilder ConfigureAgentService(
            this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices((_, services) =>
            {
                // ValidateOnStart makes a missing or empty InnovatorServerUrl in the
                // "AgentService" section fail at host start instead of at first use.
                services.AddOptions<ServerConnectionConfiguration>()
                    .BindConfiguration("AgentService")
                    .Validate(config => !string.IsNullOrEmpty(config.InnovatorServerUrl), "InnovatorServerUrl parameter is required.")
                    .ValidateOnStart();
                // The pool is a singleton, so all background services share it; the connection
                // managers and creators are new on each resolution.
                services.AddSingleton<IServerConnectionPool, HttpServerConnectionPool>();
                services.AddTransient<IHttpServerConnectionManager, HttpServerConnectionManager>();
                services.AddTransient<IHttpServerConnectionCreator, HttpServerConnectionCreator>();
                services.AddTransient<IDiscoveryDocumentProvider>(serviceProvider =>
                {
                    // The discovery provider is built per resolution from the validated server
                    // URL.
                    ServerConnectionConfiguration connectionConfiguration = serviceProvider.GetRequiredService<IOptions<ServerConnectionConfiguration>>().Value;
                    return new CacheableDiscoveryDocumentProvider(connectionConfiguration.InnovatorServerUrl, null);
                });
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureHttpsCertificatePasswordEncryption(this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices((context, services) =>
            {
                // When the key is absent nothing changes; otherwise the stored value is replaced
                // by its decrypted form, so later readers of this key get the plain password.
                string httpsCertificatePassword = context.Configuration[HttpsCertificatePasswordConfigurationKey];
                if (httpsCertificatePassword != null)
                {
                    context.Configuration[HttpsCertificatePasswordConfigurationKey] = ConfigDecryption.Decrypt(httpsCertificatePassword);
                }
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureOAuthClient(this IHostBuilder hostBuilder, string configPath)
        {
            hostBuilder.ConfigureServices(services =>
            {
                // OAuth client settings are read once and registered as a single instance.
                ClientConfiguration oAuthClientConfiguration = ConfigurationProvider.GetOAuthClientConfiguration(configPath);
                services.AddSingleton(oAuthClientConfiguration);
                services.AddTransient<ITokenProviderFactory, TokenProviderFactory>();
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureTokenValidation(this IHostBuilder hostBuilder, string configPath)
        {
            hostBuilder.ConfigureServices(services =>
            {
                TokenValidationConfiguration tokenValidationConfiguration = ConfigurationProvider.GetTokenValidationConfiguration(configPath);
                TokenValidationOptions tokenValidationOptions = GetTokenValidationOptions(tokenValidationConfiguration);

                services.AddSingleton(tokenValidationOptions);
                services.AddTokenValidation();
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureReplication(this IHostBuilder hostBuilder, string configPath)
        {
            hostBuilder.ConfigureServices(services =>
            {
                ReplicationSettings replicationSettings = ConfigurationProvider.GetReplicationConfiguration(configPath);
                services.AddSingleton(replicationSettings);
                // Replication services receive the same settings object that was registered,
                // including the default one when replication is not enabled.
                services.AddReplicationBackgroundServices(replicationSettings);
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureJobsExecution(this IHostBuilder hostBuilder)
        {
            hostBuilder.ConfigureServices((hostContext, services) =>
            {
                // Get returns null when the "JobsProcessingCycles" section is missing, and that
                // null is passed to JobsSettings as is.
                var jobsSettings = new JobsSettings(hostContext.Configuration
                    .GetSection("JobsProcessingCycles")
                    .Get<System.Collections.Generic.List<JobsCycleSettings>>());
                // Validate is called before any jobs background service is registered.
                jobsSettings.Validate();

                services.AddJobsBackgroundServices(jobsSettings);
            });

            return hostBuilder;
        }

        internal static IHostBuilder ConfigureConversion(this IHostBuilder hostBuilder, string configPath)
        {
            hostBuilder.ConfigureServices(services =>
            {
                IConversionSettings conversionSettings = ConfigurationProvider.GetConversionConfiguration(configPath);
                services.AddSingleton(conversionSettings);
                // One lock object is built from all processing cycles and registered as a
                // singleton, so scheduled and force-mode conversion services receive the same
                // instance.
                var processingCyclesLocks = new ProcessingCyclesLocks(conversionSettings.ProcessingCycles);
                services.AddSingleton(processingCyclesLocks);
                services.AddConversionBackgroundServices(conversionSettings);
                services.AddConversionForceModeBackgroundServices(conversionSettings);
            });

            return hostBuilder;
        }

        /// <summary>
        /// Maps the file-based token validation settings onto TokenValidationOptions, with the
        /// issuer taken from ServerId and cache settings copied from the cache section.
        /// </summary>
        private static TokenValidationOptions GetTokenValidationOptions(TokenValidationConfiguration tokenValidationConfiguration)
        {
            CacheConfiguration cacheConfiguration = tokenValidationConfiguration.CacheConfiguration;
            // "Innovator" is the only required scope; both of its other arguments are null.
            RequiredScope[] requiredScopes = new[] { new RequiredScope("Innovator", null, null) };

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
