/*
 * Carries what ArasLoggerSettings needs: a log path, a text output template, configuration, a
 * service provider and an event-log flag. Configuration and ServiceProvider must be set, or the
 * settings constructor throws.
 */
using Microsoft.Extensions.Configuration;

namespace Aras.Telemetry.Logs;

internal class ArasLoggerSettingsOptions
{
    internal string LogPath { get; set; } = "logs/.log";

    internal string OutputTemplate { get; set; } =
      "{Timestamp:yyyy-MM-ddTHH:mm:ss.fff} [{Level:u4}] {SourceContext} | TraceId: {TraceId} | SpanId: {SpanId} | {Message:l}{NewLine}{Exception}";

    internal IConfiguration Configuration { get; set; }

    internal IServiceProvider ServiceProvider { get; set; }

    internal bool ManageEventLogSource { get; set; }
}
