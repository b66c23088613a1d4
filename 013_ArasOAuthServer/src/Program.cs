/*
 * Starts the OAuth server host and returns its exit code. Main installs a console bootstrap
 * logger, builds the host from CreateHostBuilder and runs it until shutdown. Any startup or run
 * exception is logged as fatal and makes Main return 1. CreateHostBuilder layers ARAS_OAUTH_
 * environment variables and command-line arguments over the default configuration and sets the
 * shutdown timeout. It also swaps in a logger configured through ArasLoggerSettings and wires the
 * web host to the plugins configuration file and Startup.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using Aras.Plugins.Configuration;
using Aras.Telemetry.Logs;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.CommandLine;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Aras.OAuth.Server
{
    public class Program
    {
        private const string PluginsConfigPath = "OAuthServer.Plugins.json";
        private const string OAuthServerLogPath = "logs/OAuthServer_.log";
        /// <summary>
        /// Value in seconds, used when no shutdown timeout is configured.
        /// </summary>
        private const int DefaultShutdownTimeout = 120;

        public static int Main(string[] args)
        {
            // The bootstrap logger covers the time before the host's logging exists; UseSerilog
            // below replaces it because preserveStaticLogger is false.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    formatProvider: CultureInfo.InvariantCulture)
                .CreateBootstrapLogger();

            try
            {
                var builderContext = new HostBuilderContext
                {
                    Args = args,
                    PluginsConfigPath = PluginsConfigPath,
                    LocalizationDirectory = "./i18n/",
                };
                CreateHostBuilder(builderContext)
                    .Build()
                    .Run();
            }
            catch (Exception exception)
            {
                Log.Fatal(exception, "An unhandled exception occurred during OAuth Server bootstrapping");
                // Exit code 1 tells whatever launched the process that startup or running failed.
                return 1;
            }
            finally
            {
                // Flushes buffered log events, including the fatal entry, before the process
                // exits.
                Log.CloseAndFlush();
            }

            return 0;
        }

        /// <summary>
        /// reloadOnChange is passed only to UsePluginsConfiguration.
        /// </summary>
        internal static IHostBuilder CreateHostBuilder(HostBuilderContext builderContext, bool reloadOnChange = true)
        {
            // Materialized into an array that feeds both CreateDefaultBuilder and AddCommandLine.
            var args = builderContext.Args.ToArray();

            // Later sources win, so ARAS_OAUTH_ variables (prefix stripped) and then command-line
            // arguments override the default sources. The shutdown timeout is read in seconds from
            // the standard shutdownTimeoutSeconds key, defaulting to 120.
            return Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((context, config) => config
                    .AddEnvironmentVariables(prefix: "ARAS_OAUTH_")
                    .AddCommandLine(args))
                .ConfigureServices((context, services) =>
                    services.Configure<HostOptions>(options =>
                        options.ShutdownTimeout = TimeSpan.FromSeconds(context.Configuration.GetValue(WebHostDefaults.ShutdownTimeoutKey, DefaultShutdownTimeout))))
                .UseSerilog(
                    configureLogger: (context, services, configuration) => configuration.ReadFrom.Settings(new ArasLoggerSettings(
                            new ArasLoggerSettingsOptions
                            {
                                LogPath = OAuthServerLogPath,
                                Configuration = context.Configuration,
                                ServiceProvider = services,
                            })),
                    preserveStaticLogger: false,
                    writeToProviders: false)
                .ConfigureWebHostDefaults(webHostBuilder =>
                    webHostBuilder
                        .UseContentRoot(Directory.GetCurrentDirectory())
                        .UseSetting("LocalizationDirectory", builderContext.LocalizationDirectory)
                        .UsePluginsConfiguration(builderContext.PluginsConfigPath, reloadOnChange)
                        .UseStartup<Startup>());
        }
    }
}
