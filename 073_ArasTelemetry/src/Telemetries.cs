/*
 * Holds every exportable telemetry kind and runs all of their Configure steps together. At
 * construction it registers the licensing services when licensing is requested and at least one
 * exporter is enabled.
 */
using Aras.Telemetry.License;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry
{
    internal class Telemetries
    {
        private readonly IEnumerable<ITelemetryExportable> _telemetries;

        internal Telemetries(IServiceCollection services, IEnumerable<ITelemetryExportable> telemetries, bool useTelemetryLicensing)
        {
            // Assigned before the licensing check on the next line, because that check reads this
            // list through IsAnyExporterEnabled.
            _telemetries = telemetries;
            UseTelemetryLicensing(services, useTelemetryLicensing);
        }

        internal Telemetries Configure()
        {
            foreach (ITelemetryExportable exporter in _telemetries)
            {
                exporter.Configure();
            }

            return this;
        }

        internal bool IsAnyExporterEnabled()
        {
            // False for an empty list; true as soon as one kind reports an enabled exporter.
            return _telemetries.Any(x => x.IsAnyExporterEnabled());
        }

        private void UseTelemetryLicensing(IServiceCollection services, bool useTelemetryLicensing)
        {
            if (useTelemetryLicensing && IsAnyExporterEnabled())
            {
                _ = services.AddSingleton<ITelemetryLicenseCache, TelemetryLicenseCache>();
                _ = services.AddSingleton<ITelemetryLicenseChecker, TelemetryLicenseChecker>();
                _ = services.AddSingleton<TelemetryLicenseLoggingFilter>();
            }
        }
    }
}
