/*
 * Reads the list of OTLP exporter settings from configuration and validates it. It then registers
 * each entry as named options for the OpenTelemetry OTLP exporter, using the entry's Name, so that
 * each name can later be resolved to its own settings. The validated, read-only dictionary is then
 * queried by name: whether the name exists, whether it is enabled, and its options when enabled.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aras.Telemetry.Exporters.Otlp;

internal class OtlpExporters
{
    internal OtlpExporters(IServiceCollection services, IConfiguration configuration)
    {
        Options = ConfigureOptions(services, configuration);
    }

    internal IReadOnlyDictionary<string, OtlpExporterOptions> Options { get; }

    internal bool IsAnyExporterEnabled(string name)
    {
        return Options.Any(x => x.Key == name && x.Value.Enabled);
    }

    internal OtlpExporterOptions GetEnabledExporterOptions(string name)
    {
        // When no enabled entry matches, FirstOrDefault yields a default pair, so this returns
        // null for unknown or disabled names.
        return Options.FirstOrDefault(x => x.Key == name && x.Value.Enabled).Value;
    }

    internal bool IsSupported(string name)
    {
        return Options.Any(x => x.Key == name);
    }

    private static IReadOnlyDictionary<string, OtlpExporterOptions> ConfigureOptions(IServiceCollection services, IConfiguration configuration)
    {
        List<OtlpExporterOptions> otlpExporterOptions = new();
        // Bind fills the list from the indexed children of the section, in index order.
        configuration.GetSection(OtlpExporterOptions.ConfigurationPath()).Bind(otlpExporterOptions);
        return new ReadOnlyDictionary<string, OtlpExporterOptions>(ConfigureOpenTelemetryOtlpExporterOptions(services, configuration, otlpExporterOptions));
    }

    private static IDictionary<string, OtlpExporterOptions> ConfigureOpenTelemetryOtlpExporterOptions(IServiceCollection services, IConfiguration configuration, ICollection<OtlpExporterOptions> options)
    {
        // Validation runs before the loop, so if it throws, no named options are registered.
        IDictionary<string, OtlpExporterOptions> result = new OtlpExporterOptionsValidate().Execute(options);

        // Register Plugins Configurations.
        int index = 0;
        // The counter follows the same order as Bind, so section ":index" is registered under that
        // entry's own Name.
        foreach (var otlpExporterOptions in options)
        {
            var iSection = configuration.GetSection(OtlpExporterOptions.ConfigurationPath(index++));
            services.Configure<OpenTelemetry.Exporter.OtlpExporterOptions>(otlpExporterOptions.Name, iSection);
        }

        return result;
    }
}
