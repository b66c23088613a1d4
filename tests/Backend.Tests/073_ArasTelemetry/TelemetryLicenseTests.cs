/*
 * Checks that a token recorded as unlicensed turns off telemetry in three places: the licence
 * checker reports false, the logging filter is disabled, and the sampler drops a new server span.
 * The cache entry is keyed by the whole Authorization value, and it is valid for an hour. The
 * request carrying that header is set on IHttpContextAccessor so the checks can find the current
 * token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Aras.Telemetry;
using Aras.Telemetry.License;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Trace;
using Xunit;

namespace Backend.Tests.Telemetry;

public class TelemetryLicenseTests
{
    [Fact]
    public void RequestWhoseTokenHasNoLicenceIsNeitherTracedNorLogged()
    {
        // An enabled exporter pointed at this machine; nothing is exported in this test.
        var configuration = TelemetryTestConfiguration.Build(new Dictionary<string, string>
        {
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Name"] = "local",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Enabled"] = "true",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Endpoint"] = "http://127.0.0.1:4317",
            ["Tracing:ExportTo:0"] = "local",
        });
        // UseTelemetryLicensing is what registers the licence cache, checker, filter and sampler
        // that are resolved below.
        using var provider = TelemetryTestConfiguration.AddTelemetry(configuration, new TryAddTelemetryOptions { UseTelemetryLicensing = true });

        // The server's licence filter stores the refusal when no licence can be consumed.
        provider.GetRequiredService<ITelemetryLicenseCache>()
            .SetTelemetryLicensedByToken("Bearer token", DateTimeOffset.UtcNow.AddHours(1), false);
        var httpContext = new DefaultHttpContext();
        // The header value is exactly the cache key, "Bearer" prefix included, so the lookup finds
        // the refusal.
        httpContext.Request.Headers.Authorization = "Bearer token";
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

        Assert.False(provider.GetRequiredService<ITelemetryLicenseChecker>().IsTelemetryLicensed());
        Assert.False(provider.GetRequiredService<TelemetryLicenseLoggingFilter>().IsEnabled(null));
        var sampling = provider.GetRequiredService<LicenseTelemetrySampler>().ShouldSample(
            new SamplingParameters(default, ActivityTraceId.CreateRandom(), "request", ActivityKind.Server));
        Assert.Equal(SamplingDecision.Drop, sampling.Decision);
    }
}
