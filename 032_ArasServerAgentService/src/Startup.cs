using Aras.Common;
using Aras.ConversionFramework;
using Aras.Net;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Aras.Telemetry;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;

namespace Aras.Server.Agent.Service
{
    /// <summary>
    /// Hosts the agent's HTTP pipeline: controllers, Kestrel options, telemetry, OAuth token
    /// checks, request logging and the /health endpoint.
    /// </summary>
    internal class Startup
    {
        private readonly IConfiguration _configuration;

        public Startup(IConfiguration configuration)
        {
            // A null configuration fails at construction rather than later inside
            // ConfigureServices.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();

            services.ConfigureKestrelOptions(_configuration);

            services.TryAddTelemetry(_configuration);

            // Application requests read settings from AgentService.config, separate from the host
            // IConfiguration passed to this class.
            ConfigurationManagerWrapper configuration = new("AgentService.config");
            ApplicationRequestProvider.Instance.UseConfig(configuration);

            // The conversion server (084): the server's standard and legacy converters send it a task,
            // which it converts with the converter its settings name.
            services.AddConversionService(_configuration);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public static void Configure(IApplicationBuilder app, ClientConfiguration clientConfiguration, TokenValidationOptions tokenValidationOptions, ILogger<Startup> logger)
        {
            // If token validation cannot be installed, the app still starts, but every bearer call
            // is refused instead of passing unchecked.
            try
            {
                // Clearing the default map keeps JWT claim names such as "sub" as they appear in
                // the token, without remapping them to long URI claim types.
                JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
                app.UseSaveAppStateInContext(clientConfiguration);
                app.UseTokenValidation(tokenValidationOptions);
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, because the only other trace of it is
                // the per-request refusal.
                logger.LogError(string.Format(CultureInfo.InvariantCulture, "Failed to install OAuth token validation for Agent service:{0}{0}{1}", Environment.NewLine, ex.ToString()));

                // Keep processing requests, but refuse all requests

                app.UseMiddleware<ReadTokenMiddleware>();

                // The caught exception is handed to the middleware, so each refused request
                // carries the original setup failure.
                app.UseMiddleware<ThrowExceptionOnBearerAuthenticationMiddleware>(ex);
            }

            // Placed after authentication, so requests that token checking rejects still pass
            // through here before routing.
            app.UseSerilogRequestLogging();

            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHealthChecks("/health");
                endpoints.MapConversionService();
            });
        }
    }
}
