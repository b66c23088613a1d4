/*
 * Base for one telemetry kind that binds and validates its options section in the constructor and
 * then answers which exporters named in ExportTo are enabled. Names are checked against the shared
 * OTLP exporters and, where a subclass overrides the check, AppInsights. Each subclass supplies
 * Configure.
 */
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Exporters.Otlp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry
{
    internal abstract class TelemetryExportable<TOptions> : ITelemetryExportable where TOptions : TelemetryExportableOptions, new()
    {
        private readonly TelemetryExportableOptionsValidate<TOptions> _validate;

        protected TelemetryExportable(IServiceCollection services, IConfiguration configuration, TelemetryExporters telemetryExporters, TelemetryExportableOptionsValidate<TOptions> validate)
        {
            Services = services;
            Configuration = configuration;
            TelemetryExporters = telemetryExporters;
            _validate = validate;
            // Options are bound and validated here, so an invalid ExportTo list is reported while
            // the exportable is being constructed, before Configure runs.
            Options = ConfigureOptions(services, configuration);
        }

        protected TOptions Options { get; }

        protected TelemetryExporters TelemetryExporters { get; }

        protected IServiceCollection Services { get; }

        protected IConfiguration Configuration { get; }

        public virtual bool IsAnyExporterEnabled()
        {
            // An empty ExportTo gives false; a name counts if either OTLP or AppInsights reports
            // it enabled.
            return Options.ExportTo.Any(exporter =>
                TelemetryExporters.Otlp.IsAnyExporterEnabled(exporter) ||
                IsAppInsightsExporterEnabled(exporter)
            );
        }

        public abstract void Configure();

        internal virtual bool IsAppInsightsExporterEnabled()
        {
            return Options.ExportTo.Any(IsAppInsightsExporterEnabled);
        }

        internal virtual bool IsAnyOtlpExporterEnabled()
        {
            return Options.ExportTo.Any(exporter =>
                TelemetryExporters.Otlp.IsAnyExporterEnabled(exporter)
            );
        }

        internal virtual ICollection<OtlpExporterOptions> GetEnabledOtlpExportersOptions()
        {
            // Names for which the OTLP lookup returns null are dropped, so the array can be
            // shorter than ExportTo or empty.
            return Options.ExportTo
                .Select(exporter => TelemetryExporters.Otlp.GetEnabledExporterOptions(exporter))
                .Where(exporterOptions => exporterOptions != null)
                .ToArray();
        }

        /// <summary>
        /// False here, so this class treats no name as AppInsights unless a subclass overrides this
        /// check.
        /// </summary>
        protected virtual bool IsAppInsightsExporterEnabled(string exporter)
        {
            return false;
        }

        protected bool TryAddOtlpExporters(System.Action<string> addOtlpExporter)
        {
            // Invokes the callback once per OTLP-enabled name, in ExportTo order, and reports
            // whether any were added.
            bool added = false;
            foreach (string exporter in Options.ExportTo)
            {
                if (TelemetryExporters.Otlp.IsAnyExporterEnabled(exporter))
                {
                    addOtlpExporter(exporter);
                    added = true;
                }
            }

            return added;
        }

        private TOptions ConfigureOptions(IServiceCollection services, IConfiguration configuration)
        {
            TOptions options = new TOptions();
            IConfigurationSection section = configuration.GetSection(options.ConfigurationPath);
            section.Bind(options);
            _validate.Execute(options);
            // Also registers the section with the options system, which binds its own instance on
            // resolve. Changes made to the returned object therefore do not reach
            // IOptions<TOptions>, and TelemetryExportableDefaultExporter applies its default to
            // both.
            services.Configure<TOptions>(section);

            return options;
        }
    }
}
