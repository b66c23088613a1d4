/*
 * Shape of the Exporters configuration section: App Insights options plus any number of OTLP
 * exporter options, defaulting to an empty sequence rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Telemetry.Exporters.Otlp;

namespace Aras.Telemetry.Exporters;

internal class TelemetryExportersOptions
{
    public const string ConfigurationPathDefault = "Exporters";

    public AppInsights.AppInsightsExporterOptions AppInsights { get; set; } = new();
    public IEnumerable<IOtlpExporterOptions> Otlp { get; set; } = Enumerable.Empty<IOtlpExporterOptions>();
}
