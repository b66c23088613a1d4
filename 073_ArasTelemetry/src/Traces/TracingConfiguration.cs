/*
 * Settings tree bound from tracing configuration that decides which instrumentations are added.
 * HTTP request and HttpClient instrumentation default to enabled and SQL client to disabled. Unset
 * arrays default to empty rather than null, so AddSource and host exclusion receive an empty list.
 */
namespace Aras.Telemetry.Traces;

#pragma warning disable S109

internal class TracingConfiguration
{
    public Instrumentation Instrumentation { get; set; } = new();
    public string[] AdditionalActivitySources { get; set; } = [];
}

internal class Instrumentation
{
    public HttpRequest HttpRequest { get; set; } = new();
    public HttpClient HttpClient { get; set; } = new();
    public SqlClient SqlClient { get; set; } = new();
}

internal class HttpRequest
{
    public bool Enabled { get; set; } = true;
    public int BodySize { get; set; } = 8192;
}

internal class HttpClient
{
    public bool Enabled { get; set; } = true;
    public string[] HostsToExclude { get; set; } = [];
}

internal class SqlClient
{
    public bool Enabled { get; set; }
    public bool? SetDbStatementForText { get; set; }
}

#pragma warning restore S109
