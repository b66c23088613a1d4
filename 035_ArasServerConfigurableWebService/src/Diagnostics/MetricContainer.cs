/*
 * Owns one Meter and two duration histograms created on it, one for single requests and one for
 * batch requests. Disposing the container disposes the meter those histograms belong to.
 */
using System;
using System.Diagnostics.Metrics;
using System.Reflection;

namespace Aras.Server.ConfigurableWebServices.Diagnostics;

/// <summary>
/// Container of histograms which describe CWS requests metrics with necessary data.
/// </summary>
internal class MetricContainer : IDisposable
{
    /// <summary>
    /// Read once per process, so every container's meter carries the same entry-assembly name.
    /// </summary>
    public static readonly string MeterName =
        Assembly.GetEntryAssembly()!.GetName().Name!;

    public MetricContainer()
    {
        _meter = new Meter(MeterName);

        RequestDurationHistogram = new RequestDurationHistogramMetric(
            _meter,
            "aras.cws.request.duration");

        BatchRequestDurationHistogram = new RequestDurationHistogramMetric(
            _meter,
            "aras.cws.batch_request.duration");
    }
    
    private readonly Meter _meter;

    public RequestDurationHistogramMetric RequestDurationHistogram { get; }
    
    public RequestDurationHistogramMetric BatchRequestDurationHistogram { get; }

    /// <inheritdoc cref="IDisposable" />
    public void Dispose()
    {
        _meter?.Dispose();
    }
}
