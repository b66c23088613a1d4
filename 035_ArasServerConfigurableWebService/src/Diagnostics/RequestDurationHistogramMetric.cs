/*
 * Wraps one double histogram measured in seconds on a given meter and forwards durations to it
 * with no tags, one tag or a tag list. The struct holds only the histogram reference, so copies
 * record into the same instrument.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;

namespace Aras.Server.ConfigurableWebServices.Diagnostics;

/// <summary>
/// The histogram.
/// </summary>
/// <param name="meter">The meter</param>
/// <param name="histogramName">The name of histogram.</param>
internal readonly record struct RequestDurationHistogramMetric
{
    private readonly Histogram<double> _histogram;

    public RequestDurationHistogramMetric(Meter meter, string histogramName)
    {
        _histogram = meter.CreateHistogram<double>(
            histogramName,
            unit: "s");
    }

    /// <summary>
    /// These thin forwards are marked for inlining because they run on each recorded request.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void RecordRequestDuration(double requestDuration)
    {
        _histogram.Record(requestDuration);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void RecordRequestDuration(double requestDuration, KeyValuePair<string, object?> tag)
    {
        _histogram.Record(requestDuration, tag);
    }
    
    /// <summary>
    /// The in modifier passes the TagList by read-only reference, so the struct is not copied on
    /// each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void RecordRequestDuration(double requestDuration, in TagList tagList)
    {
        _histogram.Record(requestDuration, tagList);
    }
}
