/*
 * Configures the ASP.NET Core host for the Innovator server. ConfigureServices registers
 * telemetry, request decompression, MVC controllers with XML, OData and Newtonsoft JSON
 * formatting, an in-memory session, CORS, SOAP support, OAuth, server options and health checks.
 * Configure then builds the request pipeline in a fixed order: the error branch, routing, CORS,
 * token validation, optional session, request logging and body middlewares, and finally the
 * endpoints. The endpoints are the health checks, the MVC controllers and three SOAP services.
 * Configure resolves its token options, bootstrapper and health-check options from the container
 * filled by ConfigureServices, so ConfigureServices must run first.
 */
using Anemonis.AspNetCore.RequestDecompression;
using Aras.Common;
using Aras.HealthChecks;
using Aras.Mediator;
using Aras.OAuth.TokenValidation;
using Aras.Server.ConfigurableWebServices.Configuration;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.BrokerService;
using Aras.Server.Core.RabbitMQBroker;
using Aras.Server.Extensions;
using Aras.Server.Filters;
using Aras.Server.Formatters;
using Aras.Server.HealthCheck;
using Aras.Server.Jobs.Configuration;
using Aras.Server.Licensing;
using Aras.Server.Middlewares;
using Aras.Server.ResponseConverters;
using Aras.Server.WebServices;
using Aras.Telemetry;
using Aras.Telemetry.Logs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using SoapCore;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using ConfigurableWebServices = Aras.Server.ConfigurableWebServices;

namespace Aras.Server
{
    internal class Startup
    {
        /// <summary>
        /// Relative path of the server configuration file, passed to both the OAuth and the
        /// application request provider registrations so that they read the same file.
        /// </summary>
        private const string InnovatorServerConfigPath = "InnovatorServer.config";
        private readonly IConfiguration _configuration;

        public Startup(IConfiguration configuration)
        {
            // The configuration is read throughout ConfigureServices, so a missing instance fails
            // at construction rather than part way through registration.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Telemetry is registered first, with telemetry licensing enabled and the server's own
            // meter name, so metrics recorded by later components go to that meter.
            services.TryAddTelemetry(
                _configuration,
                new TryAddTelemetryOptions
                {
                    UseTelemetryLicensing = true,
                    MeterName = Metrics.MeterName
                });
                
            // Registers three body decompression providers for incoming requests: deflate, gzip
            // and Brotli.
            services.Configure<RequestDecompressionOptions>(o =>
            {
                o.Providers.Add<DeflateDecompressionProvider>();
                o.Providers.Add<GzipDecompressionProvider>();
                o.Providers.Add<BrotliDecompressionProvider>();
            });
            // The middleware itself is put into the container so that the instance used by
            // UseMiddleware in Configure can be resolved from it.
            services.TryAddSingleton<RequestDecompressionMiddleware>();


            // Кастомные форматеры из папки "Formatters"
            services
                .AddControllers(options =>
                {
                    // The XML input formatter is appended after the built-in input formatters,
                    // while the output formatters below are inserted at the front.
                    options.InputFormatters.Add(new XmlDocumentInputFormatter());
                    // Inserting at indexes 0, 1 and 2 places the XML document, metadata XML and
                    // OData formatters ahead of the built-in output formatters, so they are tried
                    // in that order before JSON.
                    options.OutputFormatters.Insert(0, new XmlDocumentOutputFormatter());
                    options.OutputFormatters.Insert(1, new MetadataResponseXmlFormatter());
                    options.OutputFormatters.Insert(2, new ODataResponseOutputFormatter());
                })
                .AddNewtonsoftJson(options =>
                {
                    // Changed for compatibility with .NET Framework Server activity. MetadataToJsonConverter skips specific activity Element fields, but not all.
                    options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                    // A plain DefaultContractResolver keeps property names in their declared
                    // casing instead of the camel case that AddNewtonsoftJson uses by default. The
                    // three converters then handle the metadata response types.
                    options.SerializerSettings.Converters.Add(new MetadataToJsonConverter());
                    options.SerializerSettings.Converters.Add(new ConfigurableUiMetadataToJsonConverter());
                    options.SerializerSettings.Converters.Add(new GetItemMetadataResponseConverter());
                })
                .AddApplicationPart(typeof(Startup).Assembly)
                .ConfigureApplicationPartManager(manager =>
                {
                    // Adds one more controller feature provider next to the defaults while
                    // controllers are discovered in this assembly, which is registered as an
                    // application part just above.
                    manager.FeatureProviders.Add(new InternalControllerFeatureProvider());
                });

            // Session state needs an IDistributedCache, and the in-memory one keeps session data
            // inside this process only.
            services.AddDistributedMemoryCache();
            services.AddSession(options => options.Configure(_configuration));

            // The policy name "InnovatorServer" must match the name passed to UseCors in
            // Configure.
            services.AddCors(options => options.AddInnovatorServerCorsOptions("InnovatorServer", _configuration));
            services.AddHttpContextAccessor();
            // How the mailing (056) hands on its mail: the section SmtpServer of the server's settings.
            services.AddSingleton(_configuration.GetSection("SmtpServer").Get<Core.ConfigSections.SmtpServerConfig>() ?? new Core.ConfigSections.SmtpServerConfig());

            // Добавляем обязательные компоненты для работы Web-сервисов
            services.AddMemoryCache();
            // SOAP services need SoapCore's own registrations plus the dependencies added next;
            // the endpoints themselves are mapped in Configure.
            services.AddSoapCore();

            services.AddSoapCoreDependencies();
            services.AddOAuthServices(InnovatorServerConfigPath, _configuration);

            services.AddApplicationRequestProvider(InnovatorServerConfigPath);

            services.ConfigureKestrelOptions(_configuration); // Configures Kestrel independently from thread pool settings

            // These calls add route constraints and bind option sections from configuration for
            // authentication, active users, background jobs and configurable web services.
            services.AddRouteConstraints();
            services.AddAuthenticationOptions(_configuration);
            services.AddActiveUsersManagementOptions(_configuration);
            services.AddBackgroundJobServiceOptions(_configuration);
            services.AddConfigurableWebServicesOptions(_configuration);

            AddHealthChecks(services);
        }

        /// <summary>
        /// Health checks are tagged either as system checks (the database and RabbitMQ) or as a
        /// local check (the temp folder), which lets the endpoints select them by tag.
        /// </summary>
        private void AddHealthChecks(IServiceCollection services)
        {
            services.ConfigureArasHealthChecks();

            var healthChecksBuilder = services.AddHealthChecks();
            healthChecksBuilder
                .AddCheck<DatabaseConnectivityHealthCheck>("DatabaseConnectivityHealthCheck",
                    tags: [HealthCheckConstants.SystemHealthCheckTagName])
                .AddRabbitMQ(provider =>
                    {
                        var connectionFactoryProvider = provider.GetRequiredService<IRabbitMQConnectionFactoryProvider>();
                        // The connection factory registered under the name "HealthCheck" is cast
                        // to the RabbitMQ client interface, and a new connection is opened each
                        // time the check runs.
                        return ((RabbitMQ.Client.IConnectionFactory)connectionFactoryProvider.GetConnectionFactory("HealthCheck")).CreateConnectionAsync();
                    },
                    "RabbitMQHealthCheck",
                    tags: [HealthCheckConstants.SystemHealthCheckTagName]);

            // Each listed folder gets its own read check, named for example
            // "CanReadFromFolder(data)". Each lambda captures its own loop variable, so each check
            // resolves its own folder.
            string[] writablePaths = { "data", "App_Data", "Messages" };
            foreach (var folderToCheckPermission in writablePaths)
            {
                healthChecksBuilder
                    .AddCanReadFilesCheck(provider =>
                    {
                        var serverEnvironment = provider.GetRequiredService<IServerEnvironment>();
                        // The folder path is mapped through the server environment only when the
                        // check runs, because the service provider is not available while checks
                        // are being registered.
                        return serverEnvironment.ServerMapPath(folderToCheckPermission);
                    }, $"CanReadFromFolder({folderToCheckPermission})");
            }

            // The file system access checker is registered into services alongside these checks.
            services.AddFileSystemAccessChecker();

            healthChecksBuilder.AddCheck<CanWriteToTempFolderHealthCheck>("CanWriteToTempFolderHealthCheck",
                tags: [HealthCheckConstants.LocalHealthCheckTagName]);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(
            IApplicationBuilder app,
            TokenValidationOptions tokenValidationOptions,
            InnovatorServicesBootstrapper bootstrapper,
            Microsoft.Extensions.Options.IOptions<Aras.HealthChecks.HealthCheckOptions> healthCheckSecureOptions
        )
        {
            // proper configuration & startup events are run for innovator services
            bootstrapper.Configure();

            // Исключения будут обрабатываться классом ErrorController
            app.UseExceptionHandler("/error");
            // A request re-executed to /error by the exception handler is branched off here into
            // its own routing, mapped only to the error controller. That branch never returns to
            // the main pipeline, so it skips CORS, token validation, session and the other
            // middlewares below.
            app.MapWhen(
                context => context.Request.Path == "/error",
                builder =>
                {
                    builder.UseRouting();

                    builder.UseEndpoints(routeBuilder =>
                    {
                        routeBuilder.MapControllerRoute(
                            "error",
                            "/error",
                            defaults: null,
                            constraints: null,
                            dataTokens: null
                        );
                    });
                }
            );
            // Routing runs before CORS and authentication so that these middlewares can see the
            // matched endpoint and its metadata.
            app.UseRouting();
            app.UseCors("InnovatorServer");
            // Token validation sits before the session middlewares, so a request is authenticated
            // before any session is loaded for it.
            AddAuthenticationMiddleware(app, tokenValidationOptions);
            // The session middleware, the check that the session is available and the logging of
            // the session id are grouped into one delegate and passed to UseSessionOptionally.
            app.UseSessionOptionally(appBuilder =>
            {
                appBuilder.UseSession();
                appBuilder.UseMiddleware<CheckSessionAvailableMiddleware>();
                appBuilder.UseSessionIdLogging();
            });

            // Request logging is placed after session and authentication, so it records requests
            // that reach this point. The three middlewares that follow run in order: the request
            // body is decompressed first, and only then can it be made rewindable.
            app.UseSerilogRequestLogging();
            app.UseMiddleware<RequestDecompressionMiddleware>();
            app.UseMiddleware<RewindableRequestResponseMiddleware>();
            app.UseMiddleware<ForceReadCommittedOnErrorMiddleware>();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapArasHealthChecks(
                    healthCheckSecureOptions.Value,
                    healthCheck =>
                    {
                        // The RabbitMQ check is included only when cache invalidation goes through
                        // the message queue broker; every other check is always included.
                        if (healthCheck.Name == "RabbitMQHealthCheck")
                        {
                            var innovatorServerConfig = endpoints.ServiceProvider.GetRequiredService<IInnovatorServerConfig>();
                            return innovatorServerConfig.GetCacheSettings().InvalidationBrokerType == Core.ConfigSections.CacheConfig.CacheInvalidationBrokerType.MessageQueueInvalidationBroker;
                        }

                        return true;
                    },
                    builder =>
                    {
                        // Health endpoints are marked sessionless.
                        builder.Metadata.Add(new SessionlessAttribute());
                    });

                endpoints.MapControllers();

                // Raising MaxStringContentLength to int.MaxValue removes the reader quota on
                // string length, so large XML string content in SOAP requests is not rejected.
                endpoints.UseSoapEndpoint<IConflictDetectionWebService>(
                    "/ConflictDetectionService.asmx",
                    new BasicHttpBinding() { ReaderQuotas = { MaxStringContentLength = int.MaxValue } },
                    SoapSerializer.XmlSerializer);
                endpoints.UseSoapEndpoint<ILicensingWebService>(
                    "/Licensing.asmx",
                    new BasicHttpBinding() { ReaderQuotas = { MaxStringContentLength = int.MaxValue } },
                    SoapSerializer.XmlSerializer);
                // The constructor is given the SOAP 1.2 with WS-Addressing version, but the
                // initializer replaces it with SOAP 1.2 without addressing.
                var textBinding = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8)
                {
                    MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None),
                    ReaderQuotas = { MaxStringContentLength = int.MaxValue },
                };
                var textBindingSoap1_1 = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8)
                {
                    ReaderQuotas = { MaxStringContentLength = int.MaxValue }
                };
                // Soap1.1 custom binding for support MS CRM
                var binding = new CustomBinding(textBindingSoap1_1, textBinding);
                // The custom binding holds two text encoders, one for SOAP 1.1 and one for SOAP
                // 1.2, each with the string length quota lifted.
                endpoints.UseSoapEndpoint<IAuthenticationBrokerWebService>(
                    "/AuthenticationBroker.asmx",
                    binding,
                    SoapSerializer.XmlSerializer);
            });
        }

        /// <summary>
        /// Virtual, so a derived startup class can replace how authentication is added to the
        /// pipeline.
        /// </summary>
        protected virtual void AddAuthenticationMiddleware(IApplicationBuilder app, TokenValidationOptions tokenValidationOptions)
        {
            // Clearing the static map makes inbound JWT claims keep their short names as they
            // appear in the token, for example "sub", instead of being mapped to long claim type
            // URIs. The map is process-wide, so this affects every JwtSecurityTokenHandler in the
            // process.
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
            app.UseTokenValidation(tokenValidationOptions);
        }
    }
}
