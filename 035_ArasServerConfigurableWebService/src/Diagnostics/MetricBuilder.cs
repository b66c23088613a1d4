using System.Diagnostics;

namespace Aras.Server.ConfigurableWebServices.Diagnostics;

/// <summary>
/// The class with helper handlers for meters creation.
/// </summary>
internal static class MetricBuilder
{
    /// <summary>
    /// The handler in request context of CWS events.
    /// Creates a new measurement for request.
    /// </summary>
    /// <param name="metricContainer">Container of histograms.</param>
    /// <param name="metricOperationDurationSeconds">Duration of request in seconds.</param>
    /// <param name="httpMethod">Request HTTP method.</param>
    /// <param name="httpStatusCode">Response HTTP status code.</param>
    public static void CreateRequestDurationMeasurement(
        this MetricContainer metricContainer,
        double metricOperationDurationSeconds,
        string httpMethod,
        int httpStatusCode)
    {
        // Tag names follow the OpenTelemetry HTTP conventions. For example, a 1.25 s GET answered
        // 200 records 1.25 with method "GET" and status 200.
        TagList tagList = new()
        {
            { "http.request.method", httpMethod },
            { "http.response.status_code", httpStatusCode },
        };
        
        metricContainer.RequestDurationHistogram.RecordRequestDuration(metricOperationDurationSeconds, tagList);
    }
    
    /// <summary>
    /// The handler in batch request context of CWS events.
    /// Creates a new measurement for batch request.
    /// </summary>
    /// <param name="metricContainer">Container of histograms.</param>
    /// <param name="metricOperationDurationSeconds">Duration of batch request in seconds.</param>
    /// <param name="httpStatusCode">Response HTTP status code.</param>
    public static void CreateBatchRequestDurationMeasurement(
        this MetricContainer metricContainer,
        double metricOperationDurationSeconds,
        int httpStatusCode)
    {
        // Batch measurements carry only the status code. This keeps their series split by status
        // alone, with no method dimension.
        TagList tagList = new()
        {
            { "http.response.status_code", httpStatusCode },
        };
        
        // Uses the batch histogram, so batch timings never mix with single-request timings.
        metricContainer.BatchRequestDurationHistogram.RecordRequestDuration(metricOperationDurationSeconds, tagList);
    }
}
