using System.Diagnostics;

namespace Aras.ConversionFramework.Diagnostics
{
    /// <summary>
    /// Records a task entering and leaving the queue and the processing: the count goes up at the
    /// start and down at the end, where the duration in seconds is recorded.
    /// </summary>
    internal static class MetricHelper
    {
        public static void ConversionTaskWaitingStarted(MetricContainer metricContainer)
        {
            metricContainer.WaitingTaskCount.Add(1);
        }

        public static void ConversionTaskWaitingFinished(MetricContainer metricContainer, double durationSeconds, string converterName)
        {
            metricContainer.WaitingTaskCount.Add(-1);
            metricContainer.WaitingTaskDuration.Record(durationSeconds, new TagList { { "converter.name", converterName } });
        }

        public static void ConversionTaskProcessingStarted(MetricContainer metricContainer)
        {
            metricContainer.ProcessingTaskCount.Add(1);
        }

        public static void ConversionTaskProcessingFinished(MetricContainer metricContainer, double durationSeconds, bool isFailed, string converterName)
        {
            metricContainer.ProcessingTaskCount.Add(-1);
            metricContainer.ProcessingTaskDuration.Record(durationSeconds, new TagList { { "converter.name", converterName }, { "conversion.failed", isFailed } });
        }
    }
}
