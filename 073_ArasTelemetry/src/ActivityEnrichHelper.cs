/*
 * Builds the callback that ASP.NET Core tracing runs on each incoming request, tagging its
 * activity with the SOAPAction header and, when options allow, the request body. The body is read
 * from a buffered stream and then rewound, so later request handling can still read it.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Aras.Telemetry
{
    internal class ActivityEnrichHelper
    {
        internal static Action<Activity, HttpRequest> GetEnricher(Traces.HttpRequest httpRequestOptions)
        {
            return (activity, httpRequest) =>
            {
                if (httpRequest != null)
                {
                    // A missing header gives a null tag value, and several values are joined into
                    // one string.
                    activity.AddTag("SOAPAction", (string)httpRequest.Headers["soapaction"]);
                    if (ShouldAddBody(httpRequest, httpRequestOptions))
                    {
                        activity.AddTag("Body", ReadRequestBody(httpRequest, httpRequestOptions.BodySize));
                    }
                }
            };
        }

        private static bool ShouldAddBody(HttpRequest httpRequest, Traces.HttpRequest httpRequestOptions)
        {
            // A body is captured only with a positive BodySize, a body-carrying method, and a
            // content type other than octet-stream (compared ignoring case); a request with no
            // content type still qualifies.
            if (httpRequestOptions.BodySize > 0)
            {
                if (httpRequest.Method == HttpMethods.Post || httpRequest.Method == HttpMethods.Put || httpRequest.Method == HttpMethods.Patch || httpRequest.Method == HttpMethods.Delete)
                {
                    return !"application/octet-stream".Equals(httpRequest.ContentType, StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        private static string ReadRequestBody(HttpRequest httpRequest, int bodySize)
        {
            httpRequest.EnableBuffering();

            using StreamReader reader = new StreamReader(httpRequest.Body, Encoding.UTF8, false, 8192, true);
            char[] buffer = new char[bodySize];
            int read = reader.ReadAsync(buffer, 0, bodySize).GetAwaiter().GetResult();
            httpRequest.Body.Position = 0;

            return new string(buffer[..read]);
        }
    }
}
