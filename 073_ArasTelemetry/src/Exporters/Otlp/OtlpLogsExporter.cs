/*
 * Buffers log records in a concurrent queue and sends them in batches through the batch exporter.
 * A batch is attempted when the queue reaches MaxExportBatchSize and also on a timer every
 * ScheduledDelayMilliseconds. An interlocked status flag lets only one of these attempts export at
 * a time. A caller that finds an export in progress returns at once, and its records stay queued
 * for a later trigger. Dispose drains what is queued in one batch and then stops the timer.
 */
using OpenTelemetry;
using OpenTelemetry.Logs;
using System;
using System.Collections.Concurrent;
using System.Threading;
using OpenTelemetry.Exporter;

namespace Aras.Telemetry.Exporters.Otlp;

internal class OtlpLogsExporter : IOtlpLogsExporter, IDisposable
{
    private readonly Timer _timer;
    private readonly BatchExportProcessorOptions<System.Diagnostics.Activity> _options;
    private readonly IOtlpLogsBatchExporter _otlpLogsBatchExporter;
    private readonly ConcurrentQueue<LogRecord> _logRecords = new();
    private int _exportBatchStatus  = ExportBatchStatus.Idle;
    private bool _disposed = false;

    public OtlpLogsExporter(IOtlpLogsBatchExporter otlpLogsBatchExporter, BatchExportProcessorOptions<System.Diagnostics.Activity> options)
    {
        _options = options;
        _otlpLogsBatchExporter = otlpLogsBatchExporter;
        // The first tick comes after one delay and then repeats at that same period on a
        // thread-pool thread.
        _timer = new Timer(_ => { TryExportBatch(); }, null, _options.ScheduledDelayMilliseconds, _options.ScheduledDelayMilliseconds);
    }

    public void Export(LogRecord logRecord)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(null);
        }

        _logRecords.Enqueue(logRecord);
        // With MaxExportBatchSize 512, the record that brings the queue to 512 triggers an attempt
        // for 512 records.
        if (_logRecords.Count >= _options.MaxExportBatchSize)
        {
            TryExportOneBatchAtTime(_options.MaxExportBatchSize);
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            // Takes the count queued at this moment as one batch, which may exceed
            // MaxExportBatchSize.
            ExportBatch(_logRecords.Count);
            _timer?.Dispose();
            _disposed = true;
        }
    }

    private void TryExportBatch()
    {
        if (!_logRecords.IsEmpty)
        {
            TryExportOneBatchAtTime(Math.Min(_options.MaxExportBatchSize, _logRecords.Count));
        }
    }

    private void TryExportOneBatchAtTime(int count)
    {
        // CompareExchange sets InProgress only when the status is Idle and returns the previous
        // value. Seeing Idle therefore means this caller won.
        if (Interlocked.CompareExchange(ref _exportBatchStatus, ExportBatchStatus.InProgress, ExportBatchStatus.Idle) == ExportBatchStatus.Idle)
        {
            try
            {
                ExportBatch(count);
            }
            finally
            {
                // Reset in finally, so an exception from the exporter does not leave the status
                // stuck at InProgress.
                _exportBatchStatus = ExportBatchStatus.Idle;
            }
        }
    }

    private void ExportBatch(int count)
    {
        // Rent may return a longer array. Other threads can also dequeue concurrently, so index
        // counts only the records actually taken, and the batch uses index as its length.
        LogRecord[] records = System.Buffers.ArrayPool<LogRecord>.Shared.Rent(count);
        int index = 0;
        for (var i = 0; i < count; i++)
        {
            if (_logRecords.TryDequeue(out LogRecord record))
            {
                records[index] = record;
                index++;
            }
        }

        // A count of 0, for example when disposing an empty queue, sends nothing.
        if (index > 0)
        {
            var batch = new Batch<LogRecord>(records, index);
            _otlpLogsBatchExporter.Export(batch);
        }

        System.Buffers.ArrayPool<LogRecord>.Shared.Return(records);
    }

    private static class ExportBatchStatus
    {
        public const int Idle = 1;
        public const int InProgress = 2;
    }
}
