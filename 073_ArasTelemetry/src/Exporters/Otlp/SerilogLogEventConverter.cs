/*
 * Maps a Serilog event onto an OpenTelemetry LogRecord field by field. The level goes through
 * ToLogLevel, the message is kept both as its template and as rendered text, and every event
 * property becomes an attribute. Trace context is copied only when the event carries both a trace
 * id and a span id.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using OpenTelemetry.Logs;
using Serilog.Events;

namespace Aras.Telemetry.Exporters.Otlp;

/// <summary>
/// Turns a Serilog event into an OpenTelemetry log record: level, time, message, exception, trace
/// context and the event's properties as attributes.
/// </summary>
internal class SerilogLogEventConverter : ISerilogLogEventConverter
{
    public LogRecord ConvertToLogRecord(LogEvent logEvent)
    {
        // The library builds its records internally and offers no public constructor.
        var logRecord = (LogRecord)Activator.CreateInstance(typeof(LogRecord), nonPublic: true)!;
        // Stored in UTC, whatever offset the event's timestamp had.
        logRecord.Timestamp = logEvent.Timestamp.UtcDateTime;
        logRecord.LogLevel = ToLogLevel(logEvent.Level);
        // Body keeps the raw template and FormattedMessage the rendered text, so for "User {Id}"
        // Body stays "User {Id}" while FormattedMessage reads "User 42".
        logRecord.Body = logEvent.MessageTemplate.Text;
        logRecord.FormattedMessage = logEvent.RenderMessage();
        logRecord.Exception = logEvent.Exception;
        // Category is set only when SourceContext is a scalar string; otherwise it is null.
        logRecord.CategoryName = (logEvent.Properties.GetValueOrDefault("SourceContext") as ScalarValue)?.Value as string;
        logRecord.Attributes = logEvent.Properties
            .Select(p => new KeyValuePair<string, object>(p.Key, p.Value is ScalarValue scalar ? scalar.Value : p.Value.ToString()))
            .ToList();

        // Both ids must be present; an event with only one of them gets no trace context.
        if (logEvent.TraceId is { } traceId && logEvent.SpanId is { } spanId)
        {
            logRecord.TraceId = traceId;
            logRecord.SpanId = spanId;
            // Flags come from the current Activity on this thread, not from the event, and default
            // to None.
            logRecord.TraceFlags = Activity.Current?.ActivityTraceFlags ?? ActivityTraceFlags.None;
        }

        return logRecord;
    }

    /// <summary>
    /// Fatal, and any level not listed, maps to Critical.
    /// </summary>
    private static LogLevel ToLogLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose => LogLevel.Trace,
        LogEventLevel.Debug => LogLevel.Debug,
        LogEventLevel.Information => LogLevel.Information,
        LogEventLevel.Warning => LogLevel.Warning,
        LogEventLevel.Error => LogLevel.Error,
        _ => LogLevel.Critical
    };
}
