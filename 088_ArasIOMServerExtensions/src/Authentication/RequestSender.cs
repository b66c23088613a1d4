/*
 * Sends requests without authentication and serves as the base that AuthenticatedRequestSender
 * extends. Each overload calls the supplied factory once, writes the body through the callback if
 * one is given, and returns the response. The HttpRequestMessage overloads just pass the built
 * message to sendAction. No status code is checked here, so error handling is left to the caller
 * or a subclass.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <inheritdoc cref="IRequestSender">
    internal class RequestSender : IRequestSender
    {
        /// <inheritdoc cref="IRequestSender">
        public HttpWebResponse GetResponse(Func<HttpWebRequest> createRequest)
        {
            // A null callback means the request is sent without writing a body.
            return GetResponse(createRequest, null);
        }

        /// <inheritdoc cref="IRequestSender">
        public virtual HttpWebResponse GetResponse(Func<HttpWebRequest> createRequest, Action<Stream> requestStreamCallback)
        {
            var request = createRequest();

            if (requestStreamCallback != null)
            {
                // Disposing the stream before GetResponse finishes writing the body.
                using (var stream = request.GetRequestStream())
                {
                    requestStreamCallback(stream);
                }
            }

            // The as-cast gives null for a non-HTTP response; HTTP error statuses surface as a
            // WebException from GetResponse.
            return request.GetResponse() as HttpWebResponse;
        }

        ///<inheritdoc cref="IRequestSender" />
        public Task<HttpWebResponse> GetResponseAsync(Func<HttpWebRequest> createRequest)
        {
            return GetResponseAsync(createRequest, null);
        }

        ///<inheritdoc cref="IRequestSender" />
        public virtual async Task<HttpWebResponse> GetResponseAsync(Func<HttpWebRequest> createRequest, Func<Stream, Task> requestStreamCallback)
        {
            var request = createRequest();

            if (requestStreamCallback != null)
            {
                using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await requestStreamCallback(stream).ConfigureAwait(false);
                }
            }

            return await request.GetResponseAsync().ConfigureAwait(false) as HttpWebResponse;
        }

        ///<inheritdoc cref="IRequestSender" />
        public virtual HttpResponseMessage GetResponse(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, HttpResponseMessage> sendAction)
        {
            var request = createHttpRequestMessage();
            return sendAction(request);
        }

        ///<inheritdoc cref="IRequestSender" />
        public virtual Task<HttpResponseMessage> GetResponseAsync(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, Task<HttpResponseMessage>> sendAction)
        {
            var request = createHttpRequestMessage();
            return sendAction(request);
        }
    }
}
