/*
 * Checks that a finished System.Diagnostics Activity is turned into Application Insights telemetry
 * by the ToRequestTelemetry and ToDependencyTelemetry extensions. Each test tags an activity,
 * starts and stops it so it has a start and a duration, converts it, and compares the mapped
 * fields.
 */
using System;
using System.Diagnostics;
using Aras.Telemetry.Exporter.AppInsights;
using Xunit;

namespace Backend.Tests.Telemetry;

public class AppInsightsActivityTests
{
    [Fact]
    public void ServerSpanBecomesARequestOfItsOperationWithTheRebuiltUrl()
    {
        // The parent span id is kept so the request's operation parent id can be compared with it.
        var parent = ActivitySpanId.CreateRandom();
        using var activity = new Activity("GET /items")
            .SetParentId(ActivityTraceId.CreateRandom(), parent)
            .SetTag("url.scheme", "http").SetTag("server.address", "localhost")
            .SetTag("url.path", "/items").SetTag("url.query", "?id=1")
            .SetTag("http.response.status_code", "404")
            .Start();
        activity.Stop();

        var request = activity.ToRequestTelemetry();

        Assert.Equal(new Uri("http://localhost/items?id=1"), request.Url);
        Assert.False(request.Success);
        // The operation id is the trace id in hex, which joins the request to the other telemetry
        // of its trace.
        Assert.Equal(activity.TraceId.ToHexString(), request.Context.Operation.Id);
        Assert.Equal(parent.ToHexString(), request.Context.Operation.ParentId);
    }

    [Fact]
    public void ClientSpanWithDatabaseAndHttpTagsIsReportedAsSql()
    {
        // Both database tags and an HTTP method tag are set, so the test fixes which of the two
        // kinds the conversion chooses.
        using var activity = new Activity("SELECT")
            .SetTag("db.system", "mssql").SetTag("peer.service", "db1").SetTag("db.statement", "SELECT 1")
            .SetTag("http.request.method", "GET")
            .Start();
        activity.Stop();

        var dependency = activity.ToDependencyTelemetry();

        Assert.Equal("SQL", dependency.Type);
        // The name joins peer.service and the activity's display name with " | ": db1 and SELECT
        // give "db1 | SELECT".
        Assert.Equal("db1 | SELECT", dependency.Name);
        Assert.Equal("SELECT 1", dependency.Data);
    }
}
