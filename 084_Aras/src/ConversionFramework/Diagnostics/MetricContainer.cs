/*
 * Creates one meter with four instruments: up-down counters for how many tasks are waiting and
 * processing, and histograms of their durations. Disposing the container disposes the meter, and
 * the instruments stop publishing.
 */
using System;
using System.Diagnostics.Metrics;
using System.Reflection;

namespace Aras.ConversionFramework.Diagnostics
{
    /// <summary>
    /// The counters and histograms of waiting and processing conversion tasks, on one meter named
    /// after the entry assembly.
    /// </summary>
    internal class MetricContainer : IDisposable
    {
        /// <summary>
        /// GetEntryAssembly can return null, for example under some hosts, so the fixed name is
        /// used then.
        /// </summary>
        public static readonly string MeterName = Assembly.GetEntryAssembly()?.GetName().Name ?? "Aras.ConversionFramework";

        private readonly Meter _meter;

        public MetricContainer()
        {
            // Every instance creates its own Meter under the same name, so each container must be
            // disposed separately.
            _meter = new Meter(MeterName);
            // An up-down counter accepts positive and negative amounts, so a count can rise when a
            // task starts and fall when it ends.
            WaitingTaskCount = _meter.CreateUpDownCounter<long>(Constants.MetricNames.WaitingTaskCountMetric);
            // The unit "s" means durations are recorded in seconds.
            WaitingTaskDuration = _meter.CreateHistogram<double>(Constants.MetricNames.WaitingTaskDurationMetric, "s");
            ProcessingTaskCount = _meter.CreateUpDownCounter<long>(Constants.MetricNames.ProcessingTaskCountMetric);
            ProcessingTaskDuration = _meter.CreateHistogram<double>(Constants.MetricNames.ProcessingTaskDurationMetric, "s");
        }

        public UpDownCounter<long> WaitingTaskCount { get; }

        public Histogram<double> WaitingTaskDuration { get; }

        public UpDownCounter<long> ProcessingTaskCount { get; }

        public Histogram<double> ProcessingTaskDuration { get; }

        public void Dispose()
        {
            _meter.Dispose();
        }
    }
}
