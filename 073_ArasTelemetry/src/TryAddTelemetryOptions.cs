/*
 * Caller switches for registration; both flags default to off, and MeterName defaults to null.
 */
namespace Aras.Telemetry
{
    internal class TryAddTelemetryOptions
    {
        public bool UseTelemetryLicensing { get; set; }

        public string MeterName { get; set; }
        public bool EnableWebClientTelemetry { get; set; }
    }
}
