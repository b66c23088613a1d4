/*
 * Builds the vault server's service container and HTTP request pipeline. ConfigureServices reads
 * MIME mappings and request settings from vault.config through System.Configuration, and reads
 * everything else from the host configuration. It registers two named HTTP clients, the request,
 * vault and OAuth services, CORS, health checks and a replication background service, and picks
 * the transaction store from the RedisDataStorage section. Configure then chains the middleware in
 * a fixed order and sends requests to the health, VaultServer.aspx and OData endpoints.
 */
using Aras.Common;
using Aras.HealthChecks;
using Aras.IOM.ServerExtensions;
using Aras.Net;
using Aras.OAuth.TokenValidation;
using Aras.Telemetry;
using Aras.Vault.Core;
using Aras.Vault.Core.System.IO.Abstractions;
using Aras.Vault.Server.Configuration;
using Aras.Vault.Server.HttpMethodController;
using Aras.Vault.Server.Middleware;
using Aras.Vault.Server.Plugins.Abstractions;
using Aras.Vault.Server.Transaction;
using Aras.Vault.Server.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Http;
using Polly;
using Serilog;
using System;
using System.Configuration;
using System.Net.Http;

namespace Aras.Vault.Server
{
    internal class Startup
    {
        /// <summary>
        /// The same relative file name goes to System.Configuration, to ConfigurationManagerWrapper
        /// and to AddOAuthServices, so all three read one file.
        /// </summary>
        private const string VaultConfigPath = "vault.config";
        private const string EmbeddedHealthCheckTagName = "Embedded";
        /// <summary>
        /// Host configuration from Microsoft.Extensions, separate from the vault.config settings
        /// opened in ConfigureServices.
        /// </summary>
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public Startup(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this._configuration = configuration;
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940
        public void ConfigureServices(IServiceCollection services)
        {
            // Opens vault.config as a mapped exe configuration, and ConfigurationUserLevel.None
            // means no per-user file is merged in.
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = VaultConfigPath };
            var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            // GetSection returns null when the section is absent, and the null passes through the
            // cast. A section of another type makes the cast throw.
            MimeTypeModuleConfigurationSection mimeTypeModuleConfigurationSection
                         = (MimeTypeModuleConfigurationSection)configuration.GetSection("mimeTypeModule");
            services.AddSingleton((IMimeTypeMappingConfiguration)new MimeTypeMappingConfig(mimeTypeModuleConfigurationSection));

            var configManager = new ConfigurationManagerWrapper(VaultConfigPath);
            // Done before the client registrations below, which pass this same provider instance
            // to ConfigureUsingArasNet.
            ApplicationRequestProvider.Instance.UseConfig(configManager);
            // General client: with UseCookies false the handler neither stores nor sends cookies,
            // and each request asks for a kept-alive connection.
            services
                .AddHttpClient("Aras.Vault.Server.HttpClient")
                .ConfigureUsingArasNet(ApplicationRequestProvider.Instance, () => new SocketsHttpHandler
                {
                    UseCookies = false,
                })
                .ConfigureHttpClient(client => client.DefaultRequestHeaders.Connection.Add("Keep-Alive"));

            // Uses the same handler setup as above, but cookies are handled by
            // CookieContainerHandler in the message handler chain, not by the socket handler.
            services
               .AddHttpClient("Aras.Vault.Server.InnovatorServerHttpClient")
               .ConfigureUsingArasNet(ApplicationRequestProvider.Instance, () => new SocketsHttpHandler
               {
                   UseCookies = false,
               })
               .AddHttpMessageHandler<CookieContainerHandler>()
               .ConfigureHttpClient(client => client.DefaultRequestHeaders.Connection.Add("Keep-Alive"));


            services.AddScoped<CookieContainerHandler>();
            services.AddScoped<IHttpRequestService, HttpRequestService>();
            services.AddScoped<IVaultRequestService, VaultRequestService>();
            services.ConfigureOptions<ConfigureVaultServerOptions>();
            // Built by a factory lambda so RetryHelper receives the host configuration held by
            // this instance.
            services.AddScoped<IRetryHelper, RetryHelper>(s => new RetryHelper(this._configuration));

            services.AddScoped<IInnovatorServerUrlProvider, InnovatorServerUrlProvider>();

            services.AddScoped<IHttpMethodControllerInitVariablesBehaviorFactory, HttpMethodControllerInitVariablesBehaviorFactory>();
            services.AddScoped<HttpMethodControllerFactory>();

            services.AddScoped<IDirectoryInfoFactory, WrappedDirectoryFactory>();
            services.AddScoped<IFileStreamFactory, FileStreamFactory>();
            services.AddScoped<IVaultFactory, VaultFactory>();

            services.AddScoped<UploadFileAction>();
            services.AddScoped<IVaultServerEventManager, VaultServerEventManager>();

            services.AddCacheableDiscoveryDocumentProvider();

            services.AddTransient<ITokenProviderFactory, TokenProviderFactory>();

            services
               .ConfigureArasHealthChecks()
               .AddHealthChecks();

            services.AddMemoryCache();

            services.AddOAuthServices(VaultConfigPath, _configuration);

            // A singleton, so every consumer, including ReplicationHostService, resolves the same
            // channel instance.
            services.AddSingleton<ReplicationChannel>();
            services.AddHostedService<ReplicationHostService>();

            services.AddVaultCors("Vault", this._configuration);

            AddVaultTransactionsStorage(services);

            // ASP.NET Core rejects synchronous reads and writes on request and response streams by
            // default. Without this flag on both Kestrel and IIS, such calls throw
            // InvalidOperationException.
            services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(options =>
            {
                options.AllowSynchronousIO = true;
            });
            services.Configure<Microsoft.AspNetCore.Builder.IISServerOptions>(options =>
            {
                options.AllowSynchronousIO = true;
            });
            services.ConfigureKestrelOptions(this._configuration);
            services.AddHttpContextAccessor();
            ArasTelemetryModule.TryAddTelemetry(services, this._configuration);
            AddHealthChecks(services);

            services.AddScoped<VaultServerInitializationMiddleware>();
            services.AddScoped<PreAuthenticationMiddleware>();
            services.AddSingleton<FixChunkingMiddleware>();

            services.AddVaultODataServer();
        }

        /// <summary>
        /// The check always reports Healthy and carries the tag that the /health endpoint filters
        /// on, so /health shows the process is up and runs no other check.
        /// </summary>
        private static void AddHealthChecks(IServiceCollection services)
        {
            services.AddHealthChecks()
                .AddCheck(name: "EmbeddedHealthCheck", tags: new[] { EmbeddedHealthCheckTagName }, check: () => HealthCheckResult.Healthy());
        }

        public static void Configure(
            Microsoft.AspNetCore.Builder.IApplicationBuilder app,
            TokenValidationOptions tokenValidationOptions,
            Microsoft.Extensions.Options.IOptions<HealthCheckOptions> healthCheckOptions)
        {
            // Initialization and pre-authentication run before token validation. Serilog request
            // logging comes after it, so a request ended earlier in the chain never reaches the
            // logger.
            app.UseMiddleware<VaultServerInitializationMiddleware>();
            app.UseMiddleware<PreAuthenticationMiddleware>();
            app.UseTokenValidation(tokenValidationOptions);

            app.UseSerilogRequestLogging();
            app.UseMiddleware<FixChunkingMiddleware>();
            app.UseMiddleware<MimeTypeMiddleware>();

            // Called before UseRouting, so the "Vault" policy applies to every request that
            // reaches this point, not just to routed endpoints.
            app.UseCors("Vault");
            app.UseMiddleware<HttpCachingMiddleware>();

            app.UseRouting()
               .UseEndpoints(endpoints =>
               {
                   endpoints.MapArasHealthChecks(healthCheckOptions.Value);

                   // The writer always sends "OK". The status code still follows the report, and
                   // since only the always-healthy tagged check runs, it is 200.
                   endpoints.MapHealthChecks("/health", new Microsoft.AspNetCore.Diagnostics.HealthChecks.HealthCheckOptions
                   {
                       ResponseWriter = (context, report) => context.Response.WriteAsync("OK"),
                       Predicate = registration => registration.Tags.Contains(EmbeddedHealthCheckTagName),
                   });
                   // Requests to this path go to a separate branch pipeline built only from
                   // VaultServerMiddleware.
                   endpoints.Map("/VaultServer.aspx", endpoints
                       .CreateApplicationBuilder()
                       .UseMiddleware<VaultServerMiddleware>()
                       .Build());

                   // The catch-all segment matches any path below /odata/.
                   endpoints.Map("/odata/{*catchall}", endpoints
                       .CreateApplicationBuilder()
                       .UseMiddleware<VaultODataMiddleware>()
                       .Build());
               });
        }

        private void AddVaultTransactionsStorage(IServiceCollection services)
        {
            // BindNonPublicProperties lets the binder also set properties that have non-public
            // setters.
            var redisDataStorageConfig = this._configuration.GetSection("RedisDataStorage")
                .Get<RedisDataStorageConfig>(options =>
                {
                    options.BindNonPublicProperties = true;
                });

            // When the section is missing, Get returns null and the ?. yields null, so both that
            // case and Enabled false fall to the in-memory store.
            if (redisDataStorageConfig?.Enabled == true)
            {
                // The connection is opened synchronously while services are registered, so any
                // connection error happens at startup, before requests are served.
                var connectionMultiplexer = StackExchange.Redis.ConnectionMultiplexer.Connect(redisDataStorageConfig.ConnectionString);
                services.AddSingleton<IVaultTransactionsStorage>(new RedisTransactionsStorage(connectionMultiplexer, redisDataStorageConfig.KeyPrefix));
            }
            else
            {
                // A singleton in-memory store keeps transactions only inside this process, and
                // they are gone after a restart.
                services.AddSingleton<IVaultTransactionsStorage, InMemoryTransactionsStorage>();
            }
        }
    }
}
