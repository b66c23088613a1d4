/*
 * Serilog sink that converts each log event into an OpenTelemetry LogRecord and passes it to the
 * logs exporter, which queues and batches it. Disposing the sink disposes that exporter, which
 * flushes the records still queued.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Aras.Telemetry.Exporters.Otlp;

internal class OtlpSink : ILogEventSink, IDisposable
{
    private readonly IOtlpLogsExporter _logsExporter;
    private readonly ISerilogLogEventConverter _logEventConverter;

    public OtlpSink(IOtlpLogsExporter logsExporter, ISerilogLogEventConverter logEventConverter)
    {
        _logsExporter = logsExporter;
        _logEventConverter = logEventConverter;
    }

    public void Emit(LogEvent logEvent)
    {
        _logsExporter.Export(_logEventConverter.ConvertToLogRecord(logEvent));
    }

    public void Dispose()
    {
        _logsExporter?.Dispose();
    }
}
