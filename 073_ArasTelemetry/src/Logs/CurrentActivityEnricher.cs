/*
 * Copies the current activity's span and trace IDs onto each log event as hex strings, overwriting
 * any existing values. An ID is skipped when it equals the empty constant or when no activity
 * exists.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Aras.Telemetry.Logs;

internal class CurrentActivityEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        if (Activity.Current?.SpanId.ToHexString() is { } spanId and not TelemetryConstants.EmptySpanId)
        {
            logEvent.AddOrUpdateProperty(new LogEventProperty("SpanId", new ScalarValue(spanId)));
        }

        if (Activity.Current?.TraceId.ToHexString() is { } traceId and not TelemetryConstants.EmptyTraceId)
        {
            logEvent.AddOrUpdateProperty(new LogEventProperty("TraceId", new ScalarValue(traceId)));
        }
    }
}
