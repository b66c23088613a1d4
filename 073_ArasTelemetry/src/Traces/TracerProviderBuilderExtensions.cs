/*
 * Adds ASP.NET Core, HttpClient and SqlClient tracing to a tracer provider, each only when its
 * option object is enabled. Each method returns the same builder so calls can be chained.
 */
using OpenTelemetry.Trace;
using System.Linq;

namespace Aras.Telemetry.Traces
{
    internal static class TracerProviderBuilderExtensions
    {
        public static TracerProviderBuilder TryAddAspNetCoreInstrumentation(this TracerProviderBuilder builder, HttpRequest httpRequest)
        {
            if (httpRequest.Enabled)
            {
                _ = builder.AddAspNetCoreInstrumentation(options =>
                {
                    // Incoming requests get the SOAPAction tag and, when allowed, the body from
                    // ActivityEnrichHelper.
                    options.EnrichWithHttpRequest = ActivityEnrichHelper.GetEnricher(httpRequest);
                });
            }

            return builder;
        }

        public static TracerProviderBuilder TryAddHttpClientInstrumentation(this TracerProviderBuilder builder, HttpClient httpClient)
        {
            if (httpClient.Enabled)
            {
                _ = builder.AddHttpClientInstrumentation(options =>
                {
                    options.FilterHttpRequestMessage = message => !httpClient.HostsToExclude.Contains(message.RequestUri!.Host);
                });
            }

            return builder;
        }

        public static TracerProviderBuilder TryAddSqlClientInstrumentation(this TracerProviderBuilder builder, SqlClient sqlClient)
        {
            if (sqlClient.Enabled)
            {
                builder.AddSqlClientInstrumentation(opts =>
                {
                    // The library records the statement text itself; when the setting is off the
                    // tags are removed again.
                    if (!sqlClient.SetDbStatementForText!.Value)
                    {
                        opts.EnrichWithSqlCommand = (activity, _) => activity.SetTag("db.statement", null).SetTag("db.query.text", null);
                    }
                });
            }

            return builder;
        }
    }
}
