/*
 * Contract for turning one Serilog event into an OpenTelemetry log record.
 */
using OpenTelemetry.Logs;
using Serilog.Events;

namespace Aras.Telemetry.Exporters.Otlp;

internal interface ISerilogLogEventConverter
{
    LogRecord ConvertToLogRecord(LogEvent logEvent);
}
