using Microsoft.ApplicationInsights.Channel;
using Serilog.Events;
using Serilog.Sinks.ApplicationInsights.TelemetryConverters;

namespace Aras.Telemetry.Exporters.AppInsights;

/// <summary>
/// Sends log events as traces tied to their operation: the enriched TraceId becomes the operation
/// id and SpanId its parent, as the exported requests and dependencies carry them.
/// </summary>
internal class AppInsightsLogEventConverter : TraceTelemetryConverter
{
    public override IEnumerable<ITelemetry> Convert(LogEvent logEvent, IFormatProvider formatProvider)
    {
        foreach (var telemetry in base.Convert(logEvent, formatProvider))
        {
            if (logEvent.Properties.TryGetValue(TelemetryConstants.TraceIdTag, out var traceId))
            {
                telemetry.Context.Operation.Id = (traceId as ScalarValue)?.Value?.ToString();
            }

            if (logEvent.Properties.TryGetValue(TelemetryConstants.SpanIdTag, out var spanId))
            {
                telemetry.Context.Operation.ParentId = (spanId as ScalarValue)?.Value?.ToString();
            }

            yield return telemetry;
        }
    }
}
