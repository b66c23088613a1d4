/*
 * Wraps the OpenTelemetry library's OtlpLogExporter, which is reached by its full type name
 * through reflection. It exposes that exporter's Export as a direct call on a batch of log
 * records. The exporter is built once from the given options. A compiled expression bound to that
 * instance then stands in for reflection on every call.
 */
using System;
using System.Linq.Expressions;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Logs;

namespace Aras.Telemetry.Exporters.Otlp;

internal class OtlpLogsBatchExporter : IOtlpLogsBatchExporter
{
    private const string OtlpLogExporterFullName = "OpenTelemetry.Exporter.OtlpLogExporter";
    private const string ExportMethodName = "Export";
    private readonly Action<Batch<LogRecord>> _export;

    public OtlpLogsBatchExporter(OpenTelemetry.Exporter.OtlpExporterOptions exporterOptions)
    {
        _export = CreateExportAction(exporterOptions);
    }

    public void Export(Batch<LogRecord> records)
    {
        _export(records);
    }

    private static Action<Batch<LogRecord>> CreateExportAction(OpenTelemetry.Exporter.OtlpExporterOptions exporterOptions)
    {
        var exporter = CreateOtlpLogExporter(exporterOptions);
        // The method is looked up by name only, on the runtime type of the created exporter.
        var exportMethodInfo = exporter.GetType().GetMethod(ExportMethodName);
        ParameterExpression parameterExpression = Expression.Parameter(typeof(Batch<LogRecord>));
        // Calls the method on the constant exporter instance; because the lambda is an Action, any
        // return value is discarded.
        return Expression.Lambda<Action<Batch<LogRecord>>>(
                Expression.Call(Expression.Constant(exporter), exportMethodInfo, parameterExpression), parameterExpression)
            .Compile();
    }

    private static object CreateOtlpLogExporter(OpenTelemetry.Exporter.OtlpExporterOptions exporterOptions)
    {
        // Searches the assembly that defines OtlpExporterOptions and invokes the constructor that
        // accepts the options object.
        return Activator.CreateInstance(typeof(OpenTelemetry.Exporter.OtlpExporterOptions).Assembly.GetType(OtlpLogExporterFullName), exporterOptions);
    }
}
