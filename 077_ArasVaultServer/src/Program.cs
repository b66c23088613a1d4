/*
 * Entry point that starts the vault web host. Main installs a console bootstrap logger, then
 * builds and runs the host from CreateHostBuilder. It returns 0 after a normal shutdown, or 1
 * after logging a fatal failure during startup or run, and flushes the logs either way.
 */
using System.Globalization;
using Serilog;
using Aras.Plugins.Configuration;
using Aras.Telemetry.Logs;

namespace Aras.Vault.Server
{
    public static class Program
	{
		private const string PluginsConfigPath = "VaultServer.Plugins.json";
		private const string VaultServerLogPath = "logs/VaultServer_.log";
		private const int DefaultShutdownTimeout = 120;

		public static int Main(string[] args)
		{
			Log.Logger = new LoggerConfiguration()
				.WriteTo.Console(
					outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
					formatProvider: CultureInfo.InvariantCulture)
				.CreateBootstrapLogger();
			try
			{
				CreateHostBuilder(args).Build().Run();
				return 0;
			}
			catch (Exception ex)
			{
				Log.Fatal(ex, "An unhandled exception occurred during Vault Server bootstrapping");
				return 1;
			}
			finally
			{
				Log.CloseAndFlush();
			}
		}

		/// <summary>
		/// Configuration sources are added in order: vault.config, then ARAS_VAULT_-prefixed
		/// environment variables, then command-line arguments, so later sources override earlier
		/// keys. The host shutdown timeout is read in seconds from "shutdownTimeout", with a
		/// default of 120.
		/// </summary>
		public static IHostBuilder CreateHostBuilder(string[] args) =>
			Host.CreateDefaultBuilder()
				.ConfigureAppConfiguration(builderContext => builderContext
					.AddXmlAppSettingsSection("vault.config")
					.AddEnvironmentVariables(prefix: "ARAS_VAULT_")
					.AddCommandLine(args)
				)
				.UseSerilog((context, services, configuration) =>
					configuration.ReadFrom.Settings(new ArasLoggerSettings(
						new ArasLoggerSettingsOptions
						{
							Configuration = context.Configuration,
							ServiceProvider = services,
							LogPath = VaultServerLogPath
						}))
				)
				.ConfigureWebHostDefaults(webBuilder =>
					webBuilder.UseContentRoot(Directory.GetCurrentDirectory())
						.UsePluginsConfiguration(PluginsConfigPath, true)
						.UseStartup<Startup>()
				)
				.ConfigureServices((context, collection) => collection
					.Configure<HostOptions>(options =>
						options.ShutdownTimeout = TimeSpan.FromSeconds(
							context.Configuration.GetValue("shutdownTimeout", DefaultShutdownTimeout)
						)
					)
				);
	}
}
