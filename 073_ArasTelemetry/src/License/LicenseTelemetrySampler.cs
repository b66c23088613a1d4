/*
 * OpenTelemetry sampler that records and samples when the license checker reports telemetry
 * licensed and drops otherwise. It ignores the sampling parameters entirely.
 */
using OpenTelemetry.Trace;

namespace Aras.Telemetry.License;

internal class LicenseTelemetrySampler : Sampler
{
    /// <summary>
    /// Both results are built once and reused, since every call returns one of the two fixed
    /// decisions.
    /// </summary>
    private static readonly SamplingResult StopResult = new(SamplingDecision.Drop);
    private static readonly SamplingResult ProceedResult = new(SamplingDecision.RecordAndSample);
    private readonly ITelemetryLicenseChecker _telemetryLicenseChecker;

    public LicenseTelemetrySampler(ITelemetryLicenseChecker telemetryLicenseChecker)
    {
        _telemetryLicenseChecker = telemetryLicenseChecker;
    }

    public override SamplingResult ShouldSample(in SamplingParameters samplingParameters)
    {
        if (!_telemetryLicenseChecker.IsTelemetryLicensed())
        {
            return StopResult;
        }

        return ProceedResult;
    }
}
