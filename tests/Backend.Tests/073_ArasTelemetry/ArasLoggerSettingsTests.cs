/*
 * Checks that ArasLoggerSettings, read through Serilog's ReadFrom.Settings, writes events with the
 * current activity's trace, span and session, and that the default level lets only some events
 * through. WriteLog adds a File sink to the test's settings, builds the telemetry container and a
 * logger, lets the test write, disposes the logger so the file is complete, and reads the one file
 * in a temp directory. Each test instance has its own directory, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aras.Telemetry;
using Aras.Telemetry.Logs;
using Serilog;
using Xunit;

namespace Backend.Tests.Telemetry;

public class ArasLoggerSettingsTests : IDisposable
{
    /// <summary>
    /// The fields are separated by " | ", so a message is always the third piece of a split line.
    /// </summary>
    private const string OutputTemplate =
        "[{Level:u4}] TraceId: {TraceId} | SpanId: {SpanId} | {Message:l} | SessionId: {SessionId}{NewLine}";

    /// <summary>
    /// A new GUID per instance keeps tests from reading each other's files, so Single finds only
    /// this test's log.
    /// </summary>
    private readonly string _logDirectory = Path.Combine(Path.GetTempPath(), "aras-telemetry-" + Guid.NewGuid().ToString("N"));

    private string[] WriteLog(Dictionary<string, string> settings, Action<ILogger> write)
    {
        // This changes the caller's dictionary, adding the File sink to whatever settings the test
        // gave.
        settings["LoggerConfiguration:Using:0"] = "Serilog.Sinks.File";
        settings["LoggerConfiguration:WriteTo:0:Name"] = "File";
        var configuration = TelemetryTestConfiguration.Build(settings);
        using var provider = TelemetryTestConfiguration.AddTelemetry(configuration, new TryAddTelemetryOptions());

        using (var logger = new LoggerConfiguration().ReadFrom.Settings(new ArasLoggerSettings(new ArasLoggerSettingsOptions
               {
                   Configuration = configuration,
                   ServiceProvider = provider,
                   LogPath = Path.Combine(_logDirectory, "Test_.log"),
                   OutputTemplate = OutputTemplate,
               })).CreateLogger())
        {
            // Disposing the logger at the end of this block flushes the sink before the file is
            // read.
            write(logger);
        }

        // Single throws when the sink wrote no file or more than one, and that fails the test.
        return File.ReadAllLines(Directory.GetFiles(_logDirectory).Single());
    }

    [Fact]
    public void EventCarriesTheTraceSpanAndSessionOfTheCurrentActivity()
    {
        // The W3C id format gives the trace and span ids the hex form that the expected line uses.
        using var activity = new Activity("request").SetIdFormat(ActivityIdFormat.W3C).Start();
        // The session id is a custom property of the activity, not a log property, so the settings
        // must read it from Activity.Current.
        activity.SetCustomProperty("SessionId", "session-1");

        var lines = WriteLog(new Dictionary<string, string> { ["LoggerConfiguration:MinimumLevel"] = "Information" },
                             logger => logger.Information("handled"));

        Assert.Equal(
            $"[INFO] TraceId: {activity.TraceId.ToHexString()} | SpanId: {activity.SpanId.ToHexString()} | handled | SessionId: session-1",
            Assert.Single(lines));
    }

    [Fact]
    public void WithoutALevelOnlyFatalEventsAndUnhandledExceptionsAreWritten()
    {
        var lines = WriteLog(new Dictionary<string, string>(), logger =>
        {
            logger.Error("plain error");
            // This error carries an EventId whose Name is UnhandledException, and it is expected
            // to pass the default level while the plain error is dropped.
            logger.ForContext("EventId", new { Name = "UnhandledException" }, destructureObjects: true).Error("unhandled");
            logger.Fatal("fatal");
        });

        // For example, "[FATL] TraceId: … | SpanId: … | fatal | SessionId: " splits into four
        // pieces, and piece 2 is "fatal".
        Assert.Equal(new[] { "unhandled", "fatal" }, lines.Select(line => line.Split(" | ")[2]));
    }

    public void Dispose()
    {
        if (Directory.Exists(_logDirectory))
        {
            Directory.Delete(_logDirectory, true);
        }
    }
}
