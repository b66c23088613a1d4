using OpenTelemetry.Logs;

namespace Aras.Telemetry.Exporters.Otlp;

/// <summary>
/// Queues log records and sends them in batches; disposing sends what is left.
/// </summary>
internal interface IOtlpLogsExporter : IDisposable
{
    void Export(LogRecord logRecord);
}
