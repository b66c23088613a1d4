/*
 * Adds the AppInsights exporter name to an options type's ExportTo when the configuration has no
 * ExportTo key for it. The change is applied both to an already bound instance and, through
 * PostConfigure, to every instance the options system builds.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry
{
    internal class TelemetryExportableDefaultExporter<TOptions> where TOptions : TelemetryExportableOptions
    {
        private readonly IServiceCollection _services;
        private readonly IConfiguration _configuration;

        internal TelemetryExportableDefaultExporter(IServiceCollection services, IConfiguration configuration)
        {
            _services = services;
            _configuration = configuration;
        }

        internal void TryAddTo(TOptions options)
        {
            // A present ExportTo key leaves the list untouched, so the default is never appended
            // to a configured list.
            if (!ExportToSectionExists(options))
            {
                AddDefaultExporterTo(options);
                _services.PostConfigure<TOptions>(AddDefaultExporterTo);
            }
        }

        private static void AddDefaultExporterTo(TOptions options)
        {
            options.ExportTo.Add(TelemetryExportableOptions.DefaultExporter);
        }

        private bool ExportToSectionExists(TOptions result)
        {
            return _configuration.GetSection(result.ExportToConfigurationPath()).Exists();
        }
    }
}
