/*
 * Adds the current activity's SessionId custom property to log events without replacing an
 * existing one. The cast throws if the property holds a non-string value.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Aras.Telemetry.Logs;

internal class SessionIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var sessionId = (string?)Activity.Current?.GetCustomProperty("SessionId");
        if (sessionId is not null)
        {
            logEvent.AddPropertyIfAbsent(new LogEventProperty("SessionId", new ScalarValue(sessionId)));
        }
    }
}
