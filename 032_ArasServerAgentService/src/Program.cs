/*
 * Starts the agent host. A bootstrap logger writes to the console, and also to the event log on
 * Windows, until the host's own Serilog setup replaces it. A generic host with web defaults is
 * then built and run. Any exception escaping build or run is logged as fatal, and the log is
 * flushed. The process runs as a Windows service only when no debugger is attached and --service
 * or -s is among the arguments. In that mode the content root and working directory move to the
 * parent of the assembly's folder, and the plugin environment variables are checked.
 */
using Aras.IOM.ServerExtensions;
using Aras.Plugins.Configuration;
using Aras.Telemetry.Logs;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Serilog;
using Serilog.Events;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Aras.Server.Agent.Service
{
    #region Program

    public class Program
    {
        internal const string AgentServiceConfigPath = "AgentService.config";

        /// <summary>
        /// Seconds the host waits for services to stop when configuration has no shutdown timeout
        /// value.
        /// </summary>
        private const int DefaultShutdownTimeout = 120;
        private const string AppSettingsConfigPath = "appsettings.json";
        private const string ConversionConfigPath = "conversion.config";
        private const string ReplicationConfigPath = "replication.config";
        private const string PluginsConfigPath = "AgentService.Plugins.json";
        private const string AgentServiceLogPath = "logs/AgentService_.log";
        
        public static void Main(string[] args)
        {
            Log.Logger = CreateBootstrapLogger();

            // Example: args {"-s"} with no debugger give true, but the same args under a debugger
            // give false, so a debug session always runs as a console app.
            var isService = !System.Diagnostics.Debugger.IsAttached
                && (Array.Exists(args, arg => arg == "--service") || Array.Exists(args, arg => arg == "-s"));
            
            var builderContext = new HostBuilderContext
            {
                Args = args,
                AppSettingsConfigPath = AppSettingsConfigPath,
                AgentServiceConfigPath = AgentServiceConfigPath,
                ConversionConfigPath = ConversionConfigPath,
                ReplicationConfigPath = ReplicationConfigPath,
                AgentServiceLogPath = AgentServiceLogPath,
                IsService = isService
            };

            try
            {
                var hostBuilder = CreateHostBuilder(builderContext);
                
                if (isService)
                {
                    // Puts relative paths such as appsettings.json and the log path under the
                    // parent of the assembly's folder instead of the process's starting directory.
                    var contentRoot = GetContentRoot(isService);
                    // The working directory is changed before Build, so relative config files
                    // opened while the host is being built resolve against it too.
                    Directory.SetCurrentDirectory(contentRoot);
                    _ = hostBuilder.UseContentRoot(contentRoot);
                    // Only logs a warning; startup goes on even when the variables are missing.
                    CheckEnvironmentVariables();
                }

                var host = hostBuilder.Build();
                
                host.Run();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Main returns normally after the
                // flush below.
                Log.Fatal(ex, "Agent Service FAILED to run.");
            }
            finally
            {
                // Runs on both the success and the failure path, so buffered events are written
                // before the process exits.
                Log.CloseAndFlush();
            }
        }

        internal static IHostBuilder CreateHostBuilder(HostBuilderContext builderContext)
        {
            var hostBuilder = Host.CreateDefaultBuilder(builderContext.Args)
                .ConfigureAppConfiguration(config =>
                {
                    // Removes the sources CreateDefaultBuilder added, so only the ones below
                    // apply. Later sources override earlier ones: command-line arguments win over
                    // ARAS_AGENT_ variables, which win over ASPNETCORE_ variables, then unprefixed
                    // variables, then appsettings.json.
                    config.Sources.Clear();
                    // appsettings.json is optional and reloaded on change; a prefixed variable
                    // such as ARAS_AGENT_Foo is read as key Foo.
                    _ = config.AddJsonFile(builderContext.AppSettingsConfigPath, true, true)
                      .AddEnvironmentVariables()
                      .AddEnvironmentVariables("ASPNETCORE_")
                      .AddEnvironmentVariables("ARAS_AGENT_")
                      .AddCommandLine(builderContext.Args);
                })
                .UseSerilog((context, services, logger) =>
                {
                    // The final logger is built from the host configuration and services. The
                    // event log source is managed only in service mode.
                    logger.ReadFrom.Settings(new ArasLoggerSettings(new ArasLoggerSettingsOptions
                    {
                        Configuration = context.Configuration,
                        ServiceProvider = services,
                        LogPath = builderContext.AgentServiceLogPath,
                        ManageEventLogSource = builderContext.IsService
                    }));
                })
                .ConfigureAgentService()
                .ConfigureOAuthClient(builderContext.AgentServiceConfigPath)
                .ConfigureTokenValidation(builderContext.AgentServiceConfigPath)
                .ConfigureReplication(builderContext.ReplicationConfigPath)
                .ConfigureConversion(builderContext.ConversionConfigPath)
                .ConfigureJobsExecution()
                .ConfigureHttpsCertificatePasswordEncryption()
                .ConfigureServices((context, services) =>
                {
                    _ = services.Configure<HostOptions>(options =>
                    {
                        // Example: a configured shutdown timeout of 30 gives 30 seconds; with no
                        // value set it falls back to 120 seconds.
                        options.ShutdownTimeout =
                            TimeSpan.FromSeconds(context.Configuration.GetValue(WebHostDefaults.ShutdownTimeoutKey,
                                DefaultShutdownTimeout));
                    });
                    _ = services.AddHealthChecks();
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // The web host gets the same content root choice as Main, so web-side relative
                    // paths match the host's.
                    _ = webBuilder
                        .UseContentRoot(GetContentRoot(builderContext.IsService))
                        .UsePluginsConfiguration(PluginsConfigPath, true)
                        .UseStartup<Startup>();
                });

            if (builderContext.IsService)
            {
                // Added only in service mode, so console runs keep normal console lifetime.
                _ = hostBuilder.UseWindowsService();
            }

            return hostBuilder;
        }

        private static Serilog.Extensions.Hosting.ReloadableLogger CreateBootstrapLogger()
        {
            // Console output format for startup messages, before the configured logger takes over.
            const string outputTemplate = "{Timestamp:yyyy-MM-ddTHH:mm:ss.fff} [{Level:u4}] | {Message:l}{NewLine}{Exception}";

            var logger = new LoggerConfiguration()
                .WriteTo.Console(LogEventLevel.Verbose, outputTemplate, formatProvider: CultureInfo.InvariantCulture);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // manageEventSource false means this sink writes to the "Aras Innovator" source
                // without creating it.
                _ = logger.WriteTo.EventLog("Aras Innovator", manageEventSource: false,
                    outputTemplate: "{Message}{NewLine}{Exception}", formatProvider: CultureInfo.InvariantCulture);
            }

            // A reloadable bootstrap logger can be reconfigured in place by UseSerilog once the
            // host's settings are read.
            return logger.CreateBootstrapLogger();
        }

        private static string GetContentRoot(bool isService)
        {
            // Path.Combine does not normalize "..": an assembly in <root>\bin yields <root>\bin\..
            // rather than <root>.
            return isService
                ? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..")
                : Directory.GetCurrentDirectory();
        }

        private static void CheckEnvironmentVariables()
        {
            // Both variables must be non-empty; if either is unset or empty, the warning is
            // logged.
            var hasEnvVarsConfigured =
                !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DOTNET_ADDITIONAL_DEPS")) &&
                !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DOTNET_SHARED_STORE"));
            if (!hasEnvVarsConfigured)
            {
                Log.Warning("Plugins for Agent Service cannot be loaded. It is necessary to set DOTNET_ADDITIONAL_DEPS " +
                    "and DOTNET_SHARED_STORE environment variables. " +
                    "See 'Agent Service Administrator Guide' for additional information.");
            }
        }
    }

    #endregion
}
