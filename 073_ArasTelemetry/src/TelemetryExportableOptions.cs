/*
 * Base options for one telemetry kind: its configuration path and the ExportTo list of exporter
 * names, which is empty until bound.
 */
using System.Collections.Generic;

namespace Aras.Telemetry
{
    internal abstract class TelemetryExportableOptions
    {
        internal const string DefaultExporter = "AppInsights";

        public IList<string> ExportTo { get; set; } = new List<string>();

        protected TelemetryExportableOptions(string configurationPath)
        {
            ConfigurationPath = configurationPath;
        }

        internal string ConfigurationPath { get; }

        internal string ExportToConfigurationPath()
        {
            return ConfigurationPath + ":ExportTo";
        }

        internal string ExportToConfigurationPath(int exportToIndex)
        {
            // For path WebClient:Telemetry:Metrics and index 2, this gives
            // WebClient:Telemetry:Metrics:ExportTo:2, the key that validation errors point to.
            return $"{ExportToConfigurationPath()}:{exportToIndex}";
        }
    }
}
