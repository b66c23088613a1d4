/*
 * Builds an exporter's options object from the configuration section named by the options' own
 * path, and validates it only when that section exists. It also registers the same section with
 * the options system so the options can be injected elsewhere. The options are computed once in
 * the constructor, so the validator field must be set before ConfigureOptions runs.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Telemetry.Exporters;

internal abstract class ExporterBase<TExporterOptions> : IExporter<TExporterOptions>
    where TExporterOptions : ExporterOptionsBase, new()
{
    private readonly ExporterOptionsValidate<TExporterOptions>? _validate;

    protected ExporterBase(IServiceCollection services,
                           IConfiguration configuration,
                           ExporterOptionsValidate<TExporterOptions>? validate = null)
    {
        _validate = validate;
        Options = ConfigureOptions(services, configuration);
    }

    public TExporterOptions Options { get; }

    private TExporterOptions ConfigureOptions(IServiceCollection services, IConfiguration configuration)
    {
        var options = new TExporterOptions();

        var exporterConfigurationSection = configuration.GetSection(options.ConfigurationPath);
        exporterConfigurationSection.Bind(options);

        // A missing section leaves the defaults, with Enabled false, and skips validation, so an
        // exporter that is not configured never fails startup.
        if (exporterConfigurationSection.Exists() && !string.IsNullOrEmpty(exporterConfigurationSection.Key))
        {
            _validate?.Execute(options);
        }

        // The options system binds its own instance from this section when IOptions is resolved,
        // separate from the instance returned here.
        services.Configure<TExporterOptions>(exporterConfigurationSection);

        return options;
    }
}
