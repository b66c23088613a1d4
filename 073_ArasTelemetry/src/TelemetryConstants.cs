/*
 * String constants shared across telemetry: the tracing configuration section name, tag names for
 * session, trace and span ids, and placeholder span and trace id strings.
 */
using System.Diagnostics;

namespace Aras.Telemetry
{
    internal class TelemetryConstants
    {
        internal const string TracingConfigSection = "Tracing";
        internal const string SessionIdTag = "SessionId";
        internal const string TraceIdTag = "TraceId";
        internal const string SpanIdTag = "SpanId";
        internal const string EmptySpanId = "0000000000000000";
        internal const string EmptyTraceId = "00000000000000000000000000000000";
    }
}
