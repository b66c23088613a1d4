/*
 * Records how long SQL client commands take in a histogram, using events from the SqlClient
 * diagnostic listener. The constructor creates a meter named after this assembly, a millisecond
 * histogram, and a subscription limited to the listener named SqlClientDiagnosticListener. Each
 * after-execute or command-error event records one measurement, tagged with database, server
 * address and any non-default port. Errors also carry the SQL error number. Payload fields are
 * read by reflection, so no driver types are referenced. Dispose ends the subscription and then
 * the meter.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Reflection;
using System.Text.RegularExpressions;
using OpenTelemetry;

namespace Aras.Telemetry.SqlClient;

internal class ArasSqlClientMetrics : IDisposable
{
    /// <summary>
    /// The null-forgiving operators assume the assembly name and version are present; if they are
    /// missing, type initialization throws.
    /// </summary>
    internal static readonly AssemblyName AssemblyName = typeof(ArasSqlClientMetrics).Assembly.GetName()!;
    internal static readonly string InstrumentationName = AssemblyName.Name!;
    internal static readonly string InstrumentationVersion = AssemblyName.Version!.ToString();

    internal const string SqlClientDiagnosticListenerName = "SqlClientDiagnosticListener";
    internal const string SqlMicrosoftAfterExecuteCommand = "Microsoft.Data.SqlClient.WriteCommandAfter";
    internal const string SqlMicrosoftWriteCommandError = "Microsoft.Data.SqlClient.WriteCommandError";

    private const int SqlDefaultPortNumber = 1433;

    /// <summary>
    /// Captures the port after a comma in Data Source, for example "Data Source=db1, 1500;" yields
    /// 1500. A trailing semicolon is required, so the same text at the end of the string without
    /// ";" does not match.
    /// </summary>
    private static readonly Regex _portNumberRegex = new(@"[ ]*Data[ ]+Source[ ]*=[ ]*[^;]*,[ ]*(\d+)[ ]*;",
        RegexOptions.Compiled);

    private readonly Meter _meter;
    private readonly DiagnosticSourceSubscriber _diagnosticSourceSubscriber;
    private readonly Histogram<double> _sqlClientDuration;

    public ArasSqlClientMetrics()
    {
        _meter = new Meter(InstrumentationName, InstrumentationVersion);
        _sqlClientDuration = _meter.CreateHistogram<double>(
            "db.client.request.duration", "ms", "Duration of SqlClient requests.");
        _diagnosticSourceSubscriber = new DiagnosticSourceSubscriber(OnEventWritten, listener =>
            listener.Name == SqlClientDiagnosticListenerName);
        // Subscribing in the constructor means events start flowing as soon as the instance
        // exists, before any exporter reads them.
        _diagnosticSourceSubscriber.Subscribe();
    }

    internal void OnEventWritten(string name, object payload)
    {
        // Measurements are skipped while the SDK suppresses instrumentation, which keeps telemetry
        // work from being measured as SQL work.
        if (Sdk.SuppressInstrumentation)
        {
            return;
        }

        // Event names other than these two are ignored and record nothing.
        switch (name)
        {
            case SqlMicrosoftAfterExecuteCommand:
                _sqlClientDuration.Record(GetDuration(), GetTagsList());
                break;

            case SqlMicrosoftWriteCommandError:
                var tags = GetTagsList();
                // The nested Get returns null if Exception or Number is missing, and the tag is
                // then omitted.
                var exceptionNumber = Get(Get(payload, "Exception"), "Number");
                if (exceptionNumber != null)
                {
                    tags.Add("db.mssql.error_number", (int)exceptionNumber);
                }

                _sqlClientDuration.Record(GetDuration(), tags);
                break;
        }

        TagList GetTagsList()
        {
            var tags = new TagList();
            var command = Get(payload, "Command");
            var connection = Get(command, "Connection");

            var dataSource = (string)Get(connection, "DataSource");
            var database = (string)Get(connection, "Database");
            var port = GetPortNumber((string)Get(connection, "ConnectionString"));

            tags.Add(new KeyValuePair<string, object>("db.name", database));
            tags.Add(new KeyValuePair<string, object>("server.address", dataSource));
            // The default port 1433 is left out of the tags, so "Data Source=db1;" gives no
            // server.port while a comma port of 1500 adds it.
            if (port != SqlDefaultPortNumber)
            {
                tags.Add(new KeyValuePair<string, object>("server.port", port));
            }

            return tags;
        }

        double GetDuration()
        {
            // Uses the driver's ExecutionTime statistic when present; otherwise falls back to the
            // time elapsed since the current activity started. The listener drops events with no current activity.
            if (Get(payload, "Statistics") is not System.Collections.IDictionary statistics)
            {
                return (DateTime.UtcNow - Activity.Current!.StartTimeUtc).TotalMilliseconds;
            }

            var milliseconds = statistics["ExecutionTime"];
            if (milliseconds != null)
            {
                // Unboxes the ExecutionTime statistic as a long number of milliseconds; a null
                // entry falls through to the activity-based time.
                return (long)milliseconds;
            }

            return (DateTime.UtcNow - Activity.Current!.StartTimeUtc).TotalMilliseconds;
        }
    }

    /// <summary>
    /// Returns defaultPort when the regex does not match or the captured digits do not fit in an
    /// int, for example "99999999999".
    /// </summary>
    internal static int GetPortNumber(string connectionString, int defaultPort = SqlDefaultPortNumber)
    {
        var match = _portNumberRegex.Match(connectionString);
        if (match.Success && match.Groups.Count > 1)
        {
            if (int.TryParse(match.Groups[1].Value, out var port))
            {
                return port;
            }
        }

        return defaultPort;
    }

    /// <summary>
    /// Looks up a public property by exact, case-sensitive name and returns its value. It returns
    /// null when obj is null or no such property exists.
    /// </summary>
    internal static object Get(object obj, string propertyName)
    {
        return obj?.GetType()
          .GetProperties()
          .Where(x => propertyName.Equals(x.Name, StringComparison.Ordinal))
          .FirstOrDefault()?
          .GetValue(obj);
    }

    public void Dispose()
    {
        _diagnosticSourceSubscriber?.Dispose();
        _meter?.Dispose();
    }
}
