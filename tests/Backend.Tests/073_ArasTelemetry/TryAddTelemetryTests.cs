/*
 * Checks that bad exporter configuration fails while telemetry is registered, with an
 * OptionsValidationException whose message names the configuration key at fault.
 */
using System.Collections.Generic;
using Aras.Telemetry;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.Telemetry;

public class TryAddTelemetryTests
{
    [Fact]
    public void ExportToNamingAnUnknownExporterFailsAtRegistration()
    {
        // ExportTo names "missing", and no exporter with that name is configured.
        var configuration = TelemetryTestConfiguration.Build(new Dictionary<string, string> { ["Tracing:ExportTo:0"] = "missing" });

        var error = Assert.Throws<OptionsValidationException>(() =>
            TelemetryTestConfiguration.AddTelemetry(configuration, new TryAddTelemetryOptions()));

        Assert.Contains("Configuration Key: Tracing:ExportTo:0", error.Message);
    }

    [Fact]
    public void DuplicatedOtlpExporterNameFailsAtRegistration()
    {
        var configuration = TelemetryTestConfiguration.Build(new Dictionary<string, string>
        {
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Name"] = "local",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:1:Name"] = "local",
        });

        var error = Assert.Throws<OptionsValidationException>(() =>
            TelemetryTestConfiguration.AddTelemetry(configuration, new TryAddTelemetryOptions()));

        // Two OTLP exporters share the name local, and the error points at the second one, index
        // 1, not the first.
        Assert.Contains("Configuration Key: Exporters:Aras.Telemetry.Exporter.OTLP:1:Name", error.Message);
    }
}
