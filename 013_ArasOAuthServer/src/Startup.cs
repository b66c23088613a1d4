/*
 * Sets up the OAuth server's host: registering its services, then building its HTTP request
 * pipeline. ConfigureServices picks the OAuth server config path. It loads that file into a
 * configuration object whose identity server and cookie settings feed the later registrations. It
 * also builds an application request provider that the Innovator HTTP clients use. Configure runs
 * afterwards with services resolved from that container. It orders the middleware, maps
 * controllers and health checks, and finally validates certificate lifetimes.
 */
using Aras.Common;
using Aras.HealthChecks;
using Aras.OAuth.Configuration;
using Aras.OAuth.Server.HelthChecks;
using Aras.OAuth.Server.Middlewares;
using Aras.Telemetry;

using IdentityServer4;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

using Serilog;

namespace Aras.OAuth.Server
{
    internal class Startup
    {
        private const string OAuthServerConfigPath = "OAuthServer.config";
        private readonly IConfiguration _configuration;

        public Startup(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services
            .AddStandardProtocolInfoProvider()
            .AddWindowsAuthenticationHandler()
            .AddInfrastructureServices()
            .AddInnovatorServices()
            .AddOAuthServices()
            .AddControllerServices()
            .AddLocalizationServices()
            .AddCertificatesValidationServices();

            // A path under Test:OAuthServerConfigPath overrides the default file; only a missing
            // key falls back to OAuthServerConfigPath.
            var oauthServerConfigPath = _configuration["Test:OAuthServerConfigPath"] != null ?
                        _configuration["Test:OAuthServerConfigPath"] :
                        OAuthServerConfigPath;
            // AddConfigs must run first because its result supplies the identity server settings
            // and cookie names used below.
            var configuration = services.AddConfigs(_configuration, oauthServerConfigPath);
            var applicationRequestProvider = services.AddApplicationRequestProvider(oauthServerConfigPath);

            var authenticationCookie = configuration.AuthenticationCookie;

            services
            .AddMemoryCache()
            .AddInnovatorHttpClients(applicationRequestProvider)
            .AddIdentityServer(configuration)
            .AddCookieAuthentication(_configuration, authenticationCookie.CookieName, authenticationCookie.ExternalCookieName);

            services.ConfigureKestrelOptions(_configuration);

            services.TryAddTelemetry(_configuration);

            services
            .AddControllersWithViews()
            .AddViewLocalization()
            .AddDataAnnotationsLocalization();

            services
            .ConfigureArasHealthChecks()
            .AddHealthChecks()
            .AddCheck<InnovatorServerHealthCheck>("InnovatorServerHealthCheck", tags: new[] { HealthCheckConstants.SystemHealthCheckTagName });
        }

        /// <summary>
        /// Static, so the host injects each parameter from the container built by
        /// ConfigureServices.
        /// </summary>
        public static void Configure(
            IApplicationBuilder app,
            IHostEnvironment env,
            ICertificatesLifetimeValidator certificatesLifetimeValidator,
            IOptions<HealthCheckOptions> healthCheckOptions)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseSerilogRequestLogging();
            app.UseMiddleware<AccessControlAllowCredentialsMiddleware>();
            // Identity server endpoints sit ahead of static files and routing, so they handle
            // their requests before controllers see them.
            app.UseIdentityServer();
            app.UseStaticFiles();
            app.UseRouting();

            var resourceManager = app.ApplicationServices.GetService<IResourceManager>();
            var cultures = resourceManager.GetSupportedCultures();
            // The same culture list serves formatting and UI text; "en" applies when no request
            // culture matches a supported one.
            app.UseRequestLocalization(c =>
            {
                c.DefaultRequestCulture = new RequestCulture("en");
                c.SupportedCultures = cultures;
                c.SupportedUICultures = cultures;
            });

            app.UseEndpoints(
                endpoints =>
                {
                    endpoints.MapDefaultControllerRoute();
                    endpoints.MapArasHealthChecks(healthCheckOptions.Value);
                });

            // Runs once, after the whole pipeline has been built.
            certificatesLifetimeValidator.Validate();
        }
    }
}
