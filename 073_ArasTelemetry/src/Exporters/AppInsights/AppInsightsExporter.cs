using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Aras.Telemetry.Exporters.AppInsights;

/// <summary>
/// The Application Insights exporter setting, one switch for logs and traces. When enabled it
/// registers the TelemetryClient that the logs sink writes through.
/// </summary>
internal class AppInsightsExporter : ExporterBase<AppInsightsExporterOptions>
{
    internal AppInsightsExporter(IServiceCollection services, IConfiguration configuration) : base(services,
        configuration)
    {
        if (Options.Enabled)
        {
            services.TryAddSingleton(_ => new TelemetryClient(new TelemetryConfiguration
            {
                ConnectionString = string.IsNullOrEmpty(Options.ConnectionString)
                    ? $"InstrumentationKey={Options.InstrumentationKey}"
                    : Options.ConnectionString
            }));
        }
    }

    internal bool IsSupported(string name) => Options.Name == name;

    internal bool IsLogsExporterEnabled(string name) => Options.Enabled && IsSupported(name);

    internal bool IsTracesExporterEnabled(string name) => Options.Enabled && IsSupported(name);
}
