/*
 * Checks that log events reach the OTLP exporter named in LoggerConfiguration:ExportTo over HTTP
 * with protobuf. An HttpListener on loopback acts as the collector: it accepts one request in a
 * background task and returns the request path and its body as text. The test points an exporter
 * at that listener, writes one event, disposes the logger, and then waits for the request.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Aras.Telemetry;
using Aras.Telemetry.Logs;
using Serilog;
using Xunit;

namespace Backend.Tests.Telemetry;

public class OtlpLogsExportTests
{
    [Fact]
    public async Task LogEventsReachTheOtlpCollectorNamedInExportTo()
    {
        // Binding to port 0 makes the system pick a free port, and stopping the probe releases it
        // so HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var collector = new HttpListener();
        collector.Prefixes.Add($"http://127.0.0.1:{port}/");
        collector.Start();
        var received = Task.Run(async () =>
        {
            var context = await collector.GetContextAsync();
            using var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            context.Response.StatusCode = 200;
            context.Response.Close();
            // The protobuf body is decoded as UTF-8 only so that the strings inside it can be
            // found with Contains.
            return (context.Request.Url!.AbsolutePath, Encoding.UTF8.GetString(body.ToArray()));
        });

        var configuration = TelemetryTestConfiguration.Build(new Dictionary<string, string>
        {
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Name"] = "local",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Enabled"] = "true",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Protocol"] = "HttpProtobuf",
            ["Exporters:Aras.Telemetry.Exporter.OTLP:0:Endpoint"] = $"http://127.0.0.1:{port}/v1/logs",
            ["LoggerConfiguration:ExportTo:0"] = "local",
            ["LoggerConfiguration:MinimumLevel"] = "Information",
        });
        using var provider = TelemetryTestConfiguration.AddTelemetry(configuration, new TryAddTelemetryOptions());

        // Disposing the logger flushes the queued records to the collector.
        using (var logger = new LoggerConfiguration().ReadFrom.Settings(new ArasLoggerSettings(new ArasLoggerSettingsOptions
               {
                   Configuration = configuration,
                   ServiceProvider = provider,
               })).CreateLogger())
        {
            logger.Information("Order {OrderId} shipped", 42);
        }

        // WaitAsync throws after ten seconds if no request has arrived, so the test fails instead
        // of hanging.
        var (path, body) = await received.WaitAsync(System.TimeSpan.FromSeconds(10));
        Assert.Equal("/v1/logs", path);
        // The rendered message is expected in the body, and so is the property name OrderId.
        Assert.Contains("Order 42 shipped", body);
        Assert.Contains("OrderId", body);
    }
}
