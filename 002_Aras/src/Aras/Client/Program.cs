/*
 * Boots the client web application. Main first installs a console-only bootstrap Serilog logger,
 * then builds and runs the generic host from CreateHostBuilder. That host layers the configuration
 * sources, sets the shutdown timeout, replaces the logger with one driven by telemetry settings,
 * and passes request handling to Startup. An exception thrown while building or running the host
 * is logged as fatal and gives exit code 1, while a normal stop returns 0. The logger is flushed
 * on both paths before Main returns.
 */
using System;
using System.Globalization;
using System.IO;
using Aras.Plugins.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Aras.Client
{
    public static class Program
    {
        /// <summary>
        /// AddEnvironmentVariables strips this prefix, so a variable named ARAS_CLIENT_X is read as
        /// configuration key X.
        /// </summary>
        internal const string EnvironmentVariablesPrefix = "ARAS_CLIENT_";

        internal const string InnovatorClientConfigPath = "InnovatorClient.config";

        private const string PluginsConfigPath = "InnovatorClient.Plugins.json";

        private const string InnovatorClientLogPath = "logs/InnovatorClient_.log";

        /// <summary>
        /// Used only when configuration has no value under the web host shutdown timeout key.
        /// </summary>
        private const int DefaultShutdownTimeout = 120; // in seconds

        // Sets a special preconfigured Serilog logger for the startup of the web host.
        // This allows developers to log hose events.
        // Its configuration does not rely on hosted services.
        public static int Main(string[] args)
        {
            // CreateBootstrapLogger lets UseSerilog replace this logger later, once host services
            // exist, so events logged before and during host build still reach the console.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    formatProvider: CultureInfo.InvariantCulture)
                .CreateBootstrapLogger();

            try
            {
                // Run blocks until the host shuts down, so the return 0 below is reached only
                // after a normal stop.
                CreateHostBuilder(args)
                    .Build()
                    .Run();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "An unhandled exception occurred during Innovator Client bootstrapping");
                return 1;
            }
            finally
            {
                // Runs on both the success path and the failure path, so buffered log events are
                // written before the exit code is returned.
                Log.CloseAndFlush();
            }

            return 0;
        }

        internal static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((context, builder) =>
                {
                    // Later sources override earlier ones for the same key, so command-line
                    // arguments beat ARAS_CLIENT_ variables, which beat the XML sections and the
                    // defaults added by CreateDefaultBuilder.
                    builder
                        .AddXmlStaticContentSection(InnovatorClientConfigPath)
                        .AddXmlCustomHeadersSection(InnovatorClientConfigPath)
                        .AddEnvironmentVariables(EnvironmentVariablesPrefix)
                        .AddCommandLine(args);
                })
                .ConfigureServices((context, services) =>
                {
                    // The timeout is read in seconds, so a configured value of 30 gives a 30 s
                    // graceful shutdown, and an absent value gives 120 s.
                    services.Configure<HostOptions>(options =>
                        options.ShutdownTimeout = TimeSpan.FromSeconds(context.Configuration.GetValue(WebHostDefaults.ShutdownTimeoutKey, DefaultShutdownTimeout)));
                })
                .UseSerilog((context, services, configuration) =>
                {
                    // Hands the full configuration, the service provider and the rolling log path
                    // template to the telemetry logger settings, which then configure the host's
                    // Serilog logger.
                    var telemetryLogSettings = new Aras.Telemetry.Logs.ArasLoggerSettingsOptions
                    {
                        Configuration = context.Configuration,
                        ServiceProvider = services,
                        LogPath = InnovatorClientLogPath
                    };

                    configuration
                        .ReadFrom
                        .Settings(new Aras.Telemetry.Logs.ArasLoggerSettings(telemetryLogSettings));
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Content root and web root are both the process working directory, so static
                    // files and Razor content resolve relative to where the process was started.
                    webBuilder
                        .UseContentRoot(Directory.GetCurrentDirectory())
                        .UsePluginsConfiguration(PluginsConfigPath, true)
                        .UseStartup<Startup>()
                        .UseWebRoot(Environment.CurrentDirectory);
                });
    }
}
