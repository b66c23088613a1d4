/*
 * Web client metrics exportable whose ExportTo may name web client exporters as well as the shared
 * ones. It does nothing in Configure.
 */
using Aras.Telemetry.Exporters.WebClient;
using Aras.Telemetry.Metrics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Aras.Telemetry.WebClient.Metrics
{
    internal class MetricsExportable : TelemetryExportable<MetricsOptions>
    {
        private readonly TelemetryExporters _webClientTelemetryExporters;

        internal MetricsExportable(IServiceCollection services, IConfiguration configuration, Exporters.TelemetryExporters telemetryExporters, TelemetryExporters webClientTelemetryExporters)
            : base(services, configuration, telemetryExporters, new MetricsOptionsValidate(telemetryExporters, webClientTelemetryExporters))
        {
            _webClientTelemetryExporters = webClientTelemetryExporters;
        }

        public override bool IsAnyExporterEnabled()
        {
            // Web client exporter names are checked first; otherwise the base OTLP and AppInsights
            // check decides.
            return Options.ExportTo.Any(exporter =>
                _webClientTelemetryExporters.IsAnyExporterEnabled(exporter)
            ) || base.IsAnyExporterEnabled();
        }

        /// <summary>
        /// Left empty; these options reach clients through the web client TelemetryOptions
        /// singleton registered by TryAddTelemetry.
        /// </summary>
        public override void Configure()
        {
        }
    }
}
