/*
 * Registers OpenTelemetry tracing when any exporter is enabled for traces. The constructor keeps
 * the resource builder and licensing flag, and lets TelemetryExportableDefaultExporter add a
 * default exporter to Options. Configure may install a license sampler and binds tracing settings
 * from configuration. It adds ASP.NET Core, HttpClient and SQL client instrumentation as those
 * settings allow, plus any extra activity sources, then the Application Insights and OTLP
 * exporters. Application Insights enablement here uses the traces-specific check.
 */
using Aras.Telemetry.Exporter.AppInsights;
using Aras.Telemetry.Exporters;
using Aras.Telemetry.License;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace Aras.Telemetry.Traces;

internal class TracesExportable : TelemetryExportable<TracesOptions>
{
    private readonly ResourceBuilder _resourceBuilder;
    private readonly bool _useTelemetryLicensing;

    internal TracesExportable(IServiceCollection services,
      IConfiguration configuration,
      TelemetryExporters telemetryExporters,
      ResourceBuilder resourceBuilder,
      bool useTelemetryLicensing)
      : base(services, configuration, telemetryExporters,
        new TracesOptionsValidate(telemetryExporters))
    {
        _resourceBuilder = resourceBuilder;
        _useTelemetryLicensing = useTelemetryLicensing;
        new TelemetryExportableDefaultExporter<TracesOptions>(services, configuration).TryAddTo(Options);
    }

    /// <summary>
    /// Overrides the base check so Application Insights enablement is judged by its traces setting.
    /// </summary>
    protected override bool IsAppInsightsExporterEnabled(string exporter)
    {
        return TelemetryExporters.AppInsights.IsTracesExporterEnabled(exporter);
    }

    public override void Configure()
    {
        if (IsAnyExporterEnabled())
        {
            Services.AddOpenTelemetry().WithTracing(tracerProviderBuilder =>
            {
                UseTelemetryLicensing(tracerProviderBuilder);
                // Bound inside the callback, so settings are read when the tracer provider is
                // built rather than when Configure runs.
                var options = Configuration.BindToTracingOptions();

                tracerProviderBuilder
                    .SetResourceBuilder(_resourceBuilder)
                    .TryAddAspNetCoreInstrumentation(options.Instrumentation.HttpRequest)
                    .TryAddHttpClientInstrumentation(options.Instrumentation.HttpClient)
                    .TryAddSqlClientInstrumentation(options.Instrumentation.SqlClient)
                    .AddSource(options.AdditionalActivitySources);

                TryAddAppInsightsExporter(tracerProviderBuilder);
                TryAddOtlpExporters(exporter => { tracerProviderBuilder.AddOtlpExporter(exporter, _ => { }); });
            });
        }
    }

    private void UseTelemetryLicensing(TracerProviderBuilder tracerProviderBuilder)
    {
        if (_useTelemetryLicensing)
        {
            // The sampler is registered as a singleton so SetSampler<T> can resolve it from the
            // container.
            Services.AddSingleton<LicenseTelemetrySampler>();
            tracerProviderBuilder.SetSampler<LicenseTelemetrySampler>();
        }
    }

    private void TryAddAppInsightsExporter(TracerProviderBuilder builder)
    {
        // Application Insights is added only if it is listed in ExportTo and its traces check also
        // passes.
        if (Options.ExportTo.Contains(TelemetryExporters.AppInsights.Options.Name) &&
            IsAppInsightsExporterEnabled(TelemetryExporters.AppInsights.Options.Name))
        {
            var instrumentationKey = TelemetryExporters.AppInsights.Options.InstrumentationKey;
            var connectionString = TelemetryExporters.AppInsights.Options.ConnectionString;
            // An empty or null connection string is built from the instrumentation key, so key
            // "k1" gives "InstrumentationKey=k1".
            var fullConnectionString = string.IsNullOrEmpty(connectionString)
              ? BuildConnectionString(instrumentationKey)
              : connectionString;

            builder.AddAppInsightsExporter(fullConnectionString);
        }
    }

    private static string BuildConnectionString(string instrumentationKey)
    {
        return $"InstrumentationKey={instrumentationKey}";
    }
}
