/*
 * Serilog filter that drops every log event while the license checker reports telemetry
 * unlicensed, the same check the trace sampler uses.
 */
using Serilog.Core;
using Serilog.Events;

namespace Aras.Telemetry.License;

internal class TelemetryLicenseLoggingFilter : ILogEventFilter
{
    private readonly ITelemetryLicenseChecker _telemetryLicenseChecker;

    public TelemetryLicenseLoggingFilter(ITelemetryLicenseChecker telemetryLicenseChecker)
    {
        _telemetryLicenseChecker = telemetryLicenseChecker;
    }

    public bool IsEnabled(LogEvent logEvent) => _telemetryLicenseChecker.IsTelemetryLicensed();
}
