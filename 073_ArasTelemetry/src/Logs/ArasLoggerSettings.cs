/*
 * Builds the Serilog logger configuration from the application's IConfiguration and its registered
 * services. The constructor rejects options that lack a Configuration or a ServiceProvider.
 * Configure switches activity ids to W3C format, fills defaults into the LoggerConfiguration
 * section, and reads that section into Serilog. It then adds XML destructuring and two enrichers,
 * and attaches exporters last. Exporters sit in a sub-logger, so the license filter set there
 * applies to exported events and not to the sinks read from configuration.
 */
using System.Diagnostics;
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Exporters.AppInsights;
using Aras.Telemetry.Exporters.Otlp;
using Aras.Telemetry.License;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Configuration;
using Serilog.Settings.Configuration;
using Serilog.Sinks.ApplicationInsights.TelemetryConverters;

namespace Aras.Telemetry.Logs;

internal class ArasLoggerSettings : ILoggerSettings
{
    /// <summary>
    /// Names the configuration section that both receives the defaults and is read by Serilog, so
    /// both steps must use the same value.
    /// </summary>
    internal static string SectionName = "LoggerConfiguration";

    private readonly ArasLoggerSettingsOptions _options;

    public ArasLoggerSettings(ArasLoggerSettingsOptions options)
    {
        if (options.Configuration == null)
        {
            throw new ArgumentException(nameof(options.Configuration));
        }

        if (options.ServiceProvider == null)
        {
            throw new ArgumentException(nameof(options.ServiceProvider));
        }

        _options = options;
    }

    public void Configure(LoggerConfiguration loggerConfiguration)
    {
        // This is a static setting, so it changes the id format for every Activity in the process,
        // not only for logging.
        Activity.DefaultIdFormat = ActivityIdFormat.W3C;

        // Defaults are written into the section before it is read below. Reading first would leave
        // Serilog without the default level, enrichment and sinks.
        _options.Configuration.GetSection(SectionName)
          .AddDefaultMinimumLevel()
          .AddDefaultEnrichment()
          .AddDefaultSinks(SectionName, _options.LogPath, _options.OutputTemplate, _options.ManageEventLogSource);

        var readerOptions = new ConfigurationReaderOptions { SectionName = SectionName };
        loggerConfiguration.ReadFrom.Configuration(_options.Configuration, readerOptions);

        loggerConfiguration.Destructure.With(new XmlDestructor());
        loggerConfiguration.Enrich.With<SessionIdEnricher>();
        loggerConfiguration.Enrich.With<CurrentActivityEnricher>();

        ConfigureExporters(loggerConfiguration);
    }

    private void ConfigureExporters(LoggerConfiguration loggerConfiguration)
    {
        // GetRequiredService throws if LogsExportable is not registered, so logging setup depends
        // on it being in the container.
        var logs = _options.ServiceProvider.GetRequiredService<LogsExportable>();

        if (logs.IsAnyExporterEnabled())
        {
            // The sub-logger receives every event the root logger accepts, and its own filter and
            // sinks do not affect the root sinks.
            loggerConfiguration.WriteTo.Logger(loggerConfig =>
            {
                UseLicenseFilter(loggerConfig);
                TryAddOtlpExporters(logs, loggerConfig);
                TryAddAppInsightsExporter(logs, loggerConfig);
            });
        }
    }

    private void UseLicenseFilter(LoggerConfiguration loggerConfig)
    {
        // GetService returns null when the filter is not registered; licensing filtering is then
        // skipped and every event reaches the exporters.
        var telemetryLicenseLoggingFilter = _options.ServiceProvider.GetService<TelemetryLicenseLoggingFilter>();
        if (telemetryLicenseLoggingFilter != null)
        {
            loggerConfig.Filter.With(telemetryLicenseLoggingFilter);
        }
    }

    private void TryAddOtlpExporters(LogsExportable logs, LoggerConfiguration loggerConfig)
    {
        if (logs.IsAnyOtlpExporterEnabled())
        {
            // Each registered OtlpSink becomes its own sink, so two registrations mean each event
            // is written twice, once per sink.
            var loggingSinks = _options.ServiceProvider.GetServices<OtlpSink>();
            foreach (var loggingSink in loggingSinks)
            {
                loggerConfig.WriteTo.Sink(loggingSink);
            }
        }
    }

    private void TryAddAppInsightsExporter(LogsExportable logs, LoggerConfiguration loggerConfig)
    {
        if (logs.IsAppInsightsExporterEnabled())
        {
            var telemetryClient = _options.ServiceProvider.GetRequiredService<TelemetryClient>();
            loggerConfig.WriteTo.ApplicationInsights(
              telemetryClient,
              new AppInsightsLogEventConverter());
        }
    }
}
