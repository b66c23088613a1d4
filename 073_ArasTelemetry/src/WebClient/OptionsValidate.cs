/*
 * Validates web client options. It also accepts web client exporter names and allows at most one
 * exporter besides the always-allowed one, the console exporter. The base checks for support and
 * duplicates run first.
 */
using Aras.Telemetry.Exporters;
using Aras.Telemetry.Exporters.WebClient.Console;
using Aras.Telemetry.Exporters.WebClient.GrafanaFaro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry.WebClient
{
    internal class OptionsValidate<TOptions> : TelemetryExportableOptionsValidate<TOptions> where TOptions : TelemetryExportableOptions
    {
        internal OptionsValidate(Exporters.TelemetryExporters telemetryExporters, Exporters.WebClient.TelemetryExporters webClientTelemetryExporters) : base(telemetryExporters)
        {
            WebClientTelemetryExporters = webClientTelemetryExporters;
            // The console exporter may accompany any one other exporter.
            AlwaysAllowedExporters = new List<string> { WebClientTelemetryExporters.Console.Options.Name };
        }

        protected Exporters.WebClient.TelemetryExporters WebClientTelemetryExporters { get; }

        protected IList<string> AlwaysAllowedExporters { get; }

        internal static string OnlyOneExporterOtherThanNamesCanBeSpecified(IEnumerable<string> names)
        {
            return $"Only one of the exporters other than {string.Join(", ", names)} can be specified.";
        }

        internal override bool Execute(TOptions options)
        {
            // Short-circuits, so the extra limit is checked only after the base checks return
            // true.
            return base.Execute(options) && ValidateExportToNotExceedAllowed(options);
        }

        protected override bool IsExporterSupported(string exporter)
        {
            return base.IsExporterSupported(exporter) || WebClientTelemetryExporters.IsSupported(exporter);
        }

        private bool ValidateExportToNotExceedAllowed(TOptions options)
        {
            // With ExportTo [console, X], one name counts and the list passes; [X, Y] counts two
            // and is reported against the whole ExportTo key, with the names joined by commas.
            if (options.ExportTo.Count(x => !AlwaysAllowedExporters.Contains(x)) > 1)
            {
                ExporterOptionsValidateException.Throw<TOptions>(options.ExportToConfigurationPath(), string.Join(",", options.ExportTo), OnlyOneExporterOtherThanNamesCanBeSpecified(AlwaysAllowedExporters));
            }

            return true;
        }
    }
}
