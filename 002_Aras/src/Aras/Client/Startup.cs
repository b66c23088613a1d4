/*
 * Registers the client's services and builds its request pipeline. ConfigureServices sets up MVC
 * controllers and Razor pages compiled at runtime from the working directory, caches, JavaScript
 * bundle compilation, OAuth and server connection options, telemetry and health checks. Configure
 * then orders the middleware, may compile all JavaScript bundles, and maps health check,
 * controller, Razor page and conventional module routes. A single shared
 * ApplicationRequestProvider is configured from the client config file, registered in DI and
 * reused for the health check HTTP client.
 */
using Aras.OAuth.TokenValidation;
using HealthChecks.Uris;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.RuntimeCompilation;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using System;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Aras.Client.JavaScript;
using Aras.HealthChecks;
using Microsoft.AspNetCore.Hosting;
using Aras.Client.HealthChecks;
using Aras.IOM.ServerExtensions;
using Aras.IOM;
using Aras.Net;
using Microsoft.AspNetCore.Localization;
using Aras.Cryptography;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.Net.Http;
using Aras.OAuth.Configuration;
using Aras.Telemetry;
using Microsoft.Extensions.Hosting;
using Serilog;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using Aras.Common;

namespace Aras.Client
{
    internal class Startup
    {
        /// <summary>
        /// Same file name as Program.InnovatorClientConfigPath. It feeds both the OAuth services
        /// and the request provider.
        /// </summary>
        private const string ClientConfigPath = "InnovatorClient.config";

        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _env;

        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _env = env ?? throw new ArgumentNullException(nameof(env));
        }

        // https://learn.microsoft.com/en-us/dotnet/api/microsoft.aspnetcore.builder.iapplicationbuilder?view=aspnetcore-7.0#configure
        // Current method is a public API
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews()
                .AddNewtonsoftJson()
                .AddXmlSerializerFormatters()
                .ConfigureApplicationPartManager(manager =>
                { 
                    // Adds an extra feature provider to controller discovery alongside the default
                    // ones.
                    manager.FeatureProviders.Add(new InternalControllerFeatureProvider());
                });

            services.AddRazorPages(x =>
            {
                // With root "/", Razor Pages are looked up from the content root, which is the
                // working directory, instead of a Pages folder.
                x.RootDirectory = "/";
            })
                .AddRazorRuntimeCompilation(x =>
                {
                    // Runtime compilation watches files under the working directory, so edited
                    // views there are recompiled without a rebuild.
                    string baseDirectory = Environment.CurrentDirectory + "/";

                    x.FileProviders.Add(
                        new PhysicalFileProvider(baseDirectory));
                });

            services.AddMemoryCache();
            // Decorate wraps an IRazorViewEngine that is already registered, so it must stay after
            // the MVC and Razor Pages registrations above.
            services.Decorate<IRazorViewEngine, InnovatorRazorViewEngine>();

            // Creates a new instance of FileSystem class every time, if a service that uses it is resolved from the IoC container
            services.AddTransient<IFileSystem, FileSystem>();

            services.AddDistributedMemoryCache();

            services.AddTransient<IProcessInvoker, ProcessInvoker>();
            services.AddSingleton<IJavaScriptCompiler, JavaScriptCompiler>();

            services.AddHttpContextAccessor();

            //  Handle client configuration
            services.AddSingleton<IPostConfigureOptions<ServerConnectionConfiguration>, ServerConnectionConfigurationPostConfigureOptions>();
            services.AddOAuthServices(ClientConfigPath);
            services.AddOptions<ServerConnectionConfiguration>();

            services.AddHttpServerConnectionPoolServices();

            services.AddSingleton<IInnovatorServerUrlProvider, InnovatorServerUrlProvider>();

            // Both singletons come from ClientConfig.GetServerConfig() and are created only when
            // first resolved.
            services.AddSingleton<IClientConfig>((_) => ClientConfig.GetServerConfig());
            services.AddSingleton<ClientConfiguration>(sp => ClientConfig.GetServerConfig().ClientServerOAuthConfiguration);
            services.AddTypeScriptBundleProvider(_env);

            // Enabled for both Kestrel and IIS because ASP.NET Core otherwise throws on
            // synchronous request or response body I/O.
            services.Configure<KestrelServerOptions>(options =>
            {
                options.AllowSynchronousIO = true;
            });

            services.Configure<IISServerOptions>(options =>
            {
                options.AllowSynchronousIO = true;
            });

            services.ConfigureKestrelOptions(_configuration);

            services.TryAddTelemetry(_configuration, new TryAddTelemetryOptions
            {
                EnableWebClientTelemetry = true
            });

            // The provider is returned so that the health check HTTP client uses the same
            // configured instance.
            ApplicationRequestProvider requestProvider = AddApplicationRequestProvider(services, ClientConfigPath);

            AddHealthChecks(services, requestProvider);
        }

        private static ApplicationRequestProvider AddApplicationRequestProvider(IServiceCollection services, string configPath)
        {
            var configurationManager = new ConfigurationManagerWrapper(configPath);

            // Instance is shared: UseConfig sets up that one object, and the singleton
            // registration exposes the same object through DI.
            ApplicationRequestProvider requestProvider = ApplicationRequestProvider.Instance;
            requestProvider.UseConfig(configurationManager);
            services.AddSingleton<ApplicationRequestProvider>(requestProvider);

            return requestProvider;
        }


        private static void AddHealthChecks(IServiceCollection services, ApplicationRequestProvider requestProvider)
        {
            IHealthChecksBuilder healthChecksBuilder = services.ConfigureArasHealthChecks()
                .AddHealthChecks()
                .AddCheck<InnovatorServerHealthCheck>(nameof(InnovatorServerHealthCheck), tags: new[] { HealthCheckConstants.SystemHealthCheckTagName })
                .AddCheck<JavascriptBundleHealthCheck>(nameof(JavascriptBundleHealthCheck), tags: new[] { HealthCheckConstants.LocalHealthCheckTagName });

            // The client name matches the check name. Its primary handler comes from the request
            // provider and wraps a SocketsHttpHandler with cookies and auto-redirect turned off,
            // so probes see raw responses and carry no cookies.
            var httpChecksBuilder = services.AddHttpClient("InnovatorServerHealthCheck")
                .ConfigurePrimaryHttpMessageHandler(() => requestProvider.GetHttpMessageHandler(() => new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false }));
        }


        /// <summary>
        /// Configure takes its extra parameters from DI. It throws early when env is null, because
        /// the development check below needs it.
        /// </summary>
        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env, IConfiguration configuration, IJavaScriptCompiler javaScriptCompiler, IOptions<HealthCheckOptions> healthCheckOptions, TokenValidationOptions tokenValidationOptions)
        {
            if (env == null)
            {
                throw new ArgumentNullException(nameof(env));
            }

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Request logging is first so that it covers the whole pipeline. The path-rewriting
            // and routing middlewares run before the static files, so file lookup sees the
            // rewritten paths. Endpoint mapping comes last.
            app.UseSerilogRequestLogging();
            app.UseRootSlashMiddleware();
            app.UseCachingMiddleware();
            app.UseSolutionsRouting();
            app.UseRelationshipsGridRouting();
            app.UseJavaScriptToTypeScriptUrlRewriterMiddleware();
            app.UseCustomStaticFiles(configuration, env);
            app.UseCustomHeaders(configuration);
            app.UseRouting();
            app.UseTokenValidation(tokenValidationOptions);

            // Passes in whether the OS is Windows. When compilation is enabled, all bundles are
            // updated or compiled here, and startup waits for this before the endpoints are
            // mapped.
            if (javaScriptCompiler.IsCompilationEnabled(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)))
            {
                javaScriptCompiler.UpdateOrCompileAllBundles(true);
            }

            // For example, "OAuth/Login" maps to Modules.Index with module
            // aras.innovator.AuthenticationFramework and view Login. "Modules/x/y" maps to
            // Modules.Index with module x and view y.
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapArasHealthChecks(healthCheckOptions.Value);
                endpoints.MapControllers();
                endpoints.MapRazorPages();
                endpoints.MapControllerRoute(name: "OAuth", pattern: "OAuth/{view}"
                    , defaults: new { Controller = "Modules", Action = "Index", area = "Modules", module = "aras.innovator.AuthenticationFramework" });
                endpoints.MapControllerRoute(name: "Form", pattern: "Modules/aras.innovator.core.License/{action=Index}"
                    , defaults: new { Controller = "License", area = "Modules", module = "aras.innovator.core.License" });
                endpoints.MapControllerRoute(name: "virtualgetform", pattern: "scripts/VirtualGetLicenseForm"
                    , defaults: new { Action = "GetLicenseForm", Controller = "License", area = "Modules", module = "aras.innovator.core.License" });
                endpoints.MapControllerRoute(name: "Form", pattern: "Modules/aras.innovator.core.Form/{action=Index}"
                    , defaults: new { Controller = "Form", area = "Modules", module = "aras.innovator.core.Form" });
                endpoints.MapControllerRoute(name: "virtualgetform", pattern: "scripts/virtualgetform"
                    , defaults: new { Action = "GetForm", Controller = "Form", area = "Modules", module = "aras.innovator.core.Form" });
                endpoints.MapControllerRoute(name: "Modules", pattern: "Modules/{module}/{view}"
                    , defaults: new { Controller = "Modules", Action = "Index", area = "Modules" });
                endpoints.MapControllerRoute(name: "Solutions", pattern: "Solutions/{solution}/{view}"
                   , defaults: new { Controller = "Modules", Action = "Index", area = "Solutions" });
            });
        }
    }
}
