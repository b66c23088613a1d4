namespace Aras.Telemetry.License;

/// <summary>
/// Tells whether the current request may be sent to the telemetry exporters.
/// </summary>
internal interface ITelemetryLicenseChecker
{
    bool IsTelemetryLicensed();
}
