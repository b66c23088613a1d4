/*
 * Sets up log export. Options come from the LoggerConfiguration section, a default exporter may be
 * added to them, and Configure registers one OTLP Serilog sink per enabled OTLP exporter. Nothing
 * is registered unless an OTLP exporter is enabled.
 */
using System.Linq;
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Exporters.Otlp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Logs;

internal class LogsExportable : TelemetryExportable<LogsOptions>
{
    internal LogsExportable(IServiceCollection services, IConfiguration configuration,
        TelemetryExporters telemetryExporters) : base(services, configuration, telemetryExporters,
        new LogsOptionsValidate(telemetryExporters))
    {
        new TelemetryExportableDefaultExporter<LogsOptions>(services, configuration).TryAddTo(Options);
    }

    public override void Configure()
    {
        if (!IsAnyOtlpExporterEnabled())
        {
            return;
        }

        Services.AddSingleton<ISerilogLogEventConverter, SerilogLogEventConverter>();
        // Each sink wraps a batch exporter built from its exporter's options and the shared event
        // converter. Select is deferred, so every enumeration of the registered sequence creates
        // new sinks.
        Services.AddSingleton(sp => GetEnabledOtlpExportersOptions()
            .Select(options => new OtlpSink(
                new OtlpLogsExporter(new OtlpLogsBatchExporter(options), options.BatchExportProcessorOptions),
                sp.GetService<ISerilogLogEventConverter>()!)));
    }

    protected override bool IsAppInsightsExporterEnabled(string exporter) =>
        TelemetryExporters.AppInsights.IsLogsExporterEnabled(exporter);
}
