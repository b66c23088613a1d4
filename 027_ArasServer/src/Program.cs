/*
 * Process entry point that builds and runs the Innovator Server host. A console bootstrap logger
 * covers startup until UseSerilog replaces it with the configured logger. The host uses Autofac
 * and layers the InnovatorServer XML settings, ARAS_SERVER_ environment variables and command-line
 * arguments over the defaults. It registers background services and hands web setup to Startup
 * together with the plugin configuration.
 */
using System;
using System.Globalization;
using System.IO;
using Aras.Plugins.Configuration;
using Aras.Server.CustomizationsFramework.Autofac;
using Aras.Server.Extensions;
using Aras.Server.Services;
using Aras.Telemetry.Logs;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;

namespace Aras.Server
{
    public static class Program
    {
        private const string InnovatorServerConfigPath = "InnovatorServer.config";
        private const string PluginsConfigPath = "InnovatorServer.Plugins.json";
        private const int DefaultShutdownTimeout = 120;

        public static int Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}", formatProvider: CultureInfo.InvariantCulture)
                .CreateBootstrapLogger();

            try
            {
                var builderContext = new HostBuilderContext
                {
                    Args = args,
                    InnovatorServerConfigPath = InnovatorServerConfigPath,
                    PluginsConfigPath = PluginsConfigPath
                };

                // Run blocks until the host shuts down, so 0 means a normal stop and 1 means
                // building or running threw.
                CreateHostBuilder(builderContext).Build().Run();
                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "An unhandled exception occurred during Innovator Server bootstrapping");
                return 1;
            }
            finally
            {
                // Flushes buffered log events before exit, including the fatal one above.
                Log.CloseAndFlush();
            }
        }

        internal static IHostBuilder CreateHostBuilder(HostBuilderContext builderContext) =>
            Host.CreateDefaultBuilder(builderContext.Args)
                .ConfigureHostBuilder(builderContext);

        internal static IHostBuilder ConfigureHostBuilder(this IHostBuilder hostBuilder, HostBuilderContext builderContext)
        {
            // Resolved once here and captured by the container callback; it logs through the
            // bootstrap logger, since the final logger does not exist yet.
            var customizationsResolver = InitCustomizationsResolver(Log.Logger);

            // The Autofac factory is what makes ConfigureContainer<ContainerBuilder> take effect.
            hostBuilder.UseServiceProviderFactory(new AutofacServiceProviderFactory())
                       .ConfigureAppConfiguration((context, config) => InitAppConfiguration(builderContext, config))
                       .ConfigureContainer<ContainerBuilder>(builder => builder.RegisterArasServerCoreModules(customizationsResolver))
                       .ConfigureServices(InitServices)
                       .UseSerilog(InitSerilog)
                       .ConfigureWebHostDefaults(webBuilder => InitWebHostDefaults(webBuilder, builderContext));

            return hostBuilder;
        }

        private static CustomizationResolver InitCustomizationsResolver(ILogger logger)
        {
            // A resolver created earlier in the process is reused, so repeated host builds share
            // one instance and keep its first configuration.
            if (CustomizationResolver.Instance == null)
            {
                var config = new CustomizationsFrameworkConfig("applications", "customizations", "bin", StringComparison.OrdinalIgnoreCase);
                CustomizationResolver.Create(config, logger);
            }

            return CustomizationResolver.Instance;
        }

        private static void InitAppConfiguration(HostBuilderContext builderContext, IConfigurationBuilder config)
        {
            // These sources are added after the default ones, so later sources win: command line
            // beats environment, which beats the XML file and the defaults.
            // ARAS_SERVER_Kestrel__Limits__MaxRequestBodySize becomes
            // Kestrel:Limits:MaxRequestBodySize, with the prefix stripped and the double
            // underscore turned into a colon.
            config.AddXmlAppSettingsSection(builderContext.InnovatorServerConfigPath)
                  .AddEnvironmentVariables("ARAS_SERVER_")
                  .AddCommandLine(builderContext.Args);
        }

        /// <summary>
        /// Fully qualified because Aras.Server.HostBuilderContext has the same name.
        /// </summary>
        private static void InitServices(Microsoft.Extensions.Hosting.HostBuilderContext context, IServiceCollection services)
        {
            services.AddScoped<IWarmupDatabaseService, WarmupDatabaseService>();
            services.AddHostedService<ServerWarmupBackgroundService>();
            services.AddHostedService<ActiveUsersManagementBackgroundService>();

            // The timeout is read in seconds when HostOptions are first built; a configured 30
            // gives 30 seconds.
            services.Configure<HostOptions>(options =>
            {
                // Shutdown timeout defaults to 120 seconds
                options.ShutdownTimeout = TimeSpan.FromSeconds(
                    context.Configuration.GetValue(WebHostDefaults.ShutdownTimeoutKey, DefaultShutdownTimeout));
            });
        }

        private static void InitSerilog(Microsoft.Extensions.Hosting.HostBuilderContext context, IServiceProvider services, LoggerConfiguration configuration)
        {
            // ArasLoggerSettings receives the app configuration and the built service provider, so
            // the final logger is set up only after services exist.
            configuration.ReadFrom.Settings(new ArasLoggerSettings(new ArasLoggerSettingsOptions
            {
                Configuration = context.Configuration,
                ServiceProvider = services,
                LogPath = "logs/InnovatorServer_.log",
                OutputTemplate = "{Timestamp:yyyy-MM-ddTHH:mm:ss.fff} [{Level:u4}] {SourceContext} | TraceId: {TraceId} | SpanId: {SpanId} | {Message:l} | SessionId: {SessionId}{NewLine}{Exception}",
            }));
        }

        private static void InitWebHostDefaults(IWebHostBuilder webBuilder, HostBuilderContext builderContext)
        {
            // The content root is the process working directory, so content-relative files resolve
            // from where the process is started; the plugin file is reloaded on change unless the
            // context turns that off.
            webBuilder.UseContentRoot(Directory.GetCurrentDirectory())
                      .UsePluginsConfiguration(builderContext.PluginsConfigPath, builderContext.ReloadPluginsConfigOnChange)
                      .UseStartup<Startup>();
        }
    }
}
