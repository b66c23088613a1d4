/*
 * Registers OpenTelemetry metrics collection when any exporter is enabled for metrics. The
 * validator it passes to the base rejects the Application Insights exporter. The meter name is
 * written to the current Options and, through PostConfigure, to options resolved later from the
 * container. Configure adds ASP.NET Core, HttpClient and SQL client instrumentation, then the OTLP
 * exporters and the custom meter.
 */
using Aras.Telemetry.Exporters;
using Aras.Telemetry.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;

namespace Aras.Telemetry.Metrics;

internal class MetricsExportable : TelemetryExportable<MetricsOptions>
{
    private readonly ResourceBuilder _resourceBuilder;

    internal MetricsExportable(IServiceCollection services,
      IConfiguration configuration,
      TelemetryExporters telemetryExporters,
      ResourceBuilder resourceBuilder,
      string meterName)
      : base(services, configuration, telemetryExporters,
        new MetricsOptionsValidate(telemetryExporters))
    {
        _resourceBuilder = resourceBuilder;
        // PostConfigure covers MetricsOptions instances built later by the options system. The
        // next line covers the Options instance the base already holds, which Configure reads.
        services.PostConfigure<MetricsOptions>(options => { WithMeterName(options, meterName); });
        WithMeterName(Options, meterName);
    }

    public override void Configure()
    {
        if (IsAnyExporterEnabled())
        {
            Services.AddOpenTelemetry()
              .WithMetrics(meterProviderBuilder =>
              {
                  meterProviderBuilder
                    .SetResourceBuilder(_resourceBuilder)
                    .AddAspNetCoreInstrumentation()
                    .AddHttpClientInstrumentation()
                    .AddArasSqlClientInstrumentation();

                  // Each exporter that TryAddOtlpExporters hands to the callback becomes one OTLP
                  // exporter with an empty configure action.
                  TryAddOtlpExporters(exporter => { meterProviderBuilder.AddOtlpExporter(exporter, _ => { }); });
                  TryAddMeter(meterProviderBuilder);
              });
        }
    }

    private void TryAddMeter(MeterProviderBuilder meterProviderBuilder)
    {
        // A null meter name means no custom meter is added, and only the instrumentation meters
        // report.
        if (Options.MeterName != null)
            meterProviderBuilder.AddMeter(Options.MeterName);
    }

    private static void WithMeterName(MetricsOptions options, string meterName)
    {
        options.MeterName = meterName;
    }
}
