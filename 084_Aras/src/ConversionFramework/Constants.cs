/*
 * Holds the metric names recorded for conversion tasks: a count and a duration for tasks waiting
 * in the queue, and the same pair for tasks being processed.
 */
namespace Aras.ConversionFramework
{
    internal class Constants
    {
        internal class MetricNames
        {
            internal const string WaitingTaskCountMetric = "aras.conversion_services.waiting_task.count";
            internal const string WaitingTaskDurationMetric = "aras.conversion_services.waiting_task.duration";
            internal const string ProcessingTaskCountMetric = "aras.conversion_services.processing_task.count";
            internal const string ProcessingTaskDurationMetric = "aras.conversion_services.processing_task.duration";
        }
    }
}
