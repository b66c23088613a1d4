/*
 * Contract for sending a batch of OpenTelemetry log records out.
 */
using OpenTelemetry;
using OpenTelemetry.Logs;

namespace Aras.Telemetry.Exporters.Otlp;

internal interface IOtlpLogsBatchExporter
{
    void Export(Batch<LogRecord> records);
}
