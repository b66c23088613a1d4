/*
 * Checks an options object's ExportTo list entry by entry. It reports any name that no registered
 * exporter supports and any name listed more than once, each against the configuration key of the
 * offending entry. Subclasses widen the supported names and add rules by overriding
 * IsExporterSupported and Execute.
 */
using Aras.Telemetry.Exporters;
using System.Linq;

namespace Aras.Telemetry
{
    internal class TelemetryExportableOptionsValidate<TOptions> where TOptions : TelemetryExportableOptions
    {
        internal const string ExportToContainsUnsupportedExporterName = "ExportTo contains unsupported exporter name";
        internal const string ExportToContainsDuplicatedExporterName = "ExportTo contains duplicated exporter name";

        internal TelemetryExportableOptionsValidate(TelemetryExporters telemetryExporters)
        {
            TelemetryExporters = telemetryExporters;
        }

        protected TelemetryExporters TelemetryExporters { get; }

        internal virtual bool Execute(TOptions options)
        {
            ValidateExportTo(options);

            // Returns true once the checks have run; problems are reported through
            // ExporterOptionsValidateException.Throw, not through this value.
            return true;
        }

        protected virtual bool IsExporterSupported(string exporter)
        {
            return TelemetryExporters.IsSupported(exporter);
        }

        private static void ValidateExportToContainsNoDuplicates(TOptions options, string exporter, string exportToConfigurationKey)
        {
            // Name matching is exact and case-sensitive. For ExportTo [Otlp, Otlp], the first
            // entry already finds a group of two and is reported at ExportTo:0.
            if (options.ExportTo.GroupBy(x => x).Single(x => x.Key == exporter).Count() > 1)
            {
                ExporterOptionsValidateException.Throw<TOptions>(exportToConfigurationKey, exporter, "ExportTo contains duplicated exporter name: '" + exporter + "'");
            }
        }

        private void ValidateExportTo(TOptions options)
        {
            int exportToIndex = 0;
            foreach (string exporter in options.ExportTo)
            {
                string exportToConfigurationKey = options.ExportToConfigurationPath(exportToIndex++);
                // The support check comes first, so a repeated unknown name is reported as
                // unsupported before any duplicate check.
                ValidateExportToContainsOnlySupportedExporters(exporter, exportToConfigurationKey);
                ValidateExportToContainsNoDuplicates(options, exporter, exportToConfigurationKey);
            }
        }

        private void ValidateExportToContainsOnlySupportedExporters(string exporter, string exportToConfigurationKey)
        {
            if (!IsExporterSupported(exporter))
            {
                ExporterOptionsValidateException.Throw<TOptions>(exportToConfigurationKey, exporter, "ExportTo contains unsupported exporter name: '" + exporter + "'");
            }
        }
    }
}
