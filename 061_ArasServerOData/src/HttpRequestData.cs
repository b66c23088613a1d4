/*
 * Copies one HttpRequestMessage into plain values that can be read without the message: the URL,
 * the method name, the headers as a NameValueCollection and the body as text.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;

namespace Aras.Server.OData
{
    /// <summary>One request of a $batch body: its URL, method, headers (content headers included) and body.</summary>
    internal class HttpRequestData : IHttpRequestData
    {
        internal HttpRequestData(HttpRequestMessage requestMessage)
        {
            RequestUri = requestMessage.RequestUri;
            Method = requestMessage.Method.Method;
            Headers = new NameValueCollection();
            // Message headers come first, then content headers such as Content-Type; a header with
            // several values is stored as one comma-joined string.
            var headers = requestMessage.Content == null ? requestMessage.Headers : requestMessage.Headers.Concat(requestMessage.Content.Headers);
            foreach (var header in headers)
            {
                Headers.Add(header.Key, string.Join(",", header.Value));
            }
            // Reads the body synchronously, blocking until it is read; a message without content
            // gets an empty string rather than null.
            RequestBody = requestMessage.Content?.ReadAsStringAsync().GetAwaiter().GetResult() ?? string.Empty;
        }

        public Uri RequestUri { get; }

        public string Method { get; }

        public NameValueCollection Headers { get; }

        public string RequestBody { get; }
    }
}
