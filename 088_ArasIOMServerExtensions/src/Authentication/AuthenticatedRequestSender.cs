/*
 * Sends HTTP requests through the base RequestSender and lets an authenticator sign them. If the
 * server rejects the first attempt as unauthenticated, it retries once with full authentication.
 * In each of the four overloads, the caller's request factory is wrapped in a lambda that calls
 * PreAuthenticate on the first pass and Authenticate on the retry. The factory therefore runs
 * twice and must build a new request each time. The HttpWebRequest overloads find the rejection in
 * the WebException that carries the response, while the HttpRequestMessage overloads turn a
 * non-success status into an IomHttpRequestException themselves. Any other failure, or a failed
 * retry, reaches the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <inheritdoc cref="IRequestSender">
    /// <summary>
    /// Class that wraps {@link HttpWebResponse} authentication mechanism. Uses the provided <see>IAuthenticator</see>.
    /// </summary>
    internal class AuthenticatedRequestSender : RequestSender
    {
        /// <summary>
        /// Decides how each request is signed and which responses count as unauthenticated; both
        /// the first attempt and the retry use it.
        /// </summary>
        private readonly IAuthenticator _authenticator;

        internal AuthenticatedRequestSender(IAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        ///<inheritdoc cref="RequestSender" />
        public override HttpWebResponse GetResponse(Func<HttpWebRequest> createRequest, Action<Stream> requestStreamCallback)
        {
            HttpWebResponse response;

            try
            {
                response = base.GetResponse(
                    () =>
                    {
                        var request = createRequest();
                        _authenticator.PreAuthenticate(request);
                        return request;
                    },
                    requestStreamCallback
                );
            }
            catch (WebException ex)
            {
                // HttpWebRequest reports error statuses as a WebException, so the server's
                // response, if there is one, is taken from the exception.
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    // With no HTTP response, such as after a connection failure, there is nothing
                    // to check, so the original exception is rethrown with its stack kept.
                    throw;
                }

                // Any response the authenticator does not class as unauthenticated is rethrown
                // without a retry.
                if (!_authenticator.IsUnauthenticated(response))
                {
                    throw;
                }

                // Authenticate and try again
                response = base.GetResponse(
                    () =>
                    {
                        // The factory is called again for a new request object, and the base
                        // sender runs requestStreamCallback again, so the callback must be able to
                        // write the same body a second time.
                        var request = createRequest();
                        // The retry gets Authenticate instead of PreAuthenticate; if it fails as
                        // well, its exception leaves this method because there is only one retry.
                        _authenticator.Authenticate(request);
                        return request;
                    },
                    requestStreamCallback
                );
            }

            return response;
        }

        ///<inheritdoc cref="RequestSender" />
        public override async Task<HttpWebResponse> GetResponseAsync(Func<HttpWebRequest> createRequest, Func<Stream, Task> requestStreamCallback)
        {
            HttpWebResponse response;

            try
            {
                // Same flow as the synchronous overload, but awaited; ConfigureAwait(false) keeps
                // the continuations off the caller's context.
                response = await base.GetResponseAsync(
                        () =>
                        {
                            var request = createRequest();
                            _authenticator.PreAuthenticate(request);
                            return request;
                        },
                        requestStreamCallback
                    ).ConfigureAwait(false);
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }

                if (!_authenticator.IsUnauthenticated(response))
                {
                    throw;
                }

                // Authenticate and try again
                response = await base.GetResponseAsync(
                        () =>
                        {
                            var request = createRequest();
                            _authenticator.Authenticate(request);
                            return request;
                        },
                        requestStreamCallback
                    ).ConfigureAwait(false);
            }

            return response;
        }

        ///<inheritdoc cref="RequestSender" />
        public override async Task<HttpResponseMessage> GetResponseAsync(
            Func<HttpRequestMessage> createHttpRequestMessage,
            Func<HttpRequestMessage, Task<HttpResponseMessage>> sendAction)
        {
            // Starts as null so the catch block can see whatever response the first attempt
            // produced.
            HttpResponseMessage response = null;
            try
            {
                response = await base.GetResponseAsync(
                        () =>
                        {
                            var request = createHttpRequestMessage();
                            _authenticator.PreAuthenticate(request);
                            return request;
                        },
                        sendAction
                    ).ConfigureAwait(false);

                // Turns a non-success status into an IomHttpRequestException so the catch below
                // can decide on a retry; a success falls through to the return.
                EnsureSuccessStatusCode(response);
            }
            catch (IomHttpRequestException)
            {
                if (!_authenticator.IsUnauthenticated(response))
                {
                    throw;
                }

                response = await base.GetResponseAsync(
                        () =>
                        {
                            var request = createHttpRequestMessage();
                            _authenticator.Authenticate(request);
                            return request;
                        },
                        sendAction
                    ).ConfigureAwait(false);

                // A failed retry throws a new IomHttpRequestException here, which this catch does
                // not handle, so it reaches the caller.
                EnsureSuccessStatusCode(response);
            }

            return response;
        }

        ///<inheritdoc cref="RequestSender" />
        public override HttpResponseMessage GetResponse(Func<HttpRequestMessage> createHttpRequestMessage, Func<HttpRequestMessage, HttpResponseMessage> sendAction)
        {
            HttpResponseMessage response = null;
            try
            {
                response = base.GetResponse(
                    () =>
                    {
                        var request = createHttpRequestMessage();
                        _authenticator.PreAuthenticate(request);
                        return request;
                    },
                    sendAction
                );

                EnsureSuccessStatusCode(response);
            }
            catch (IomHttpRequestException)
            {
                // Null means sendAction threw before any response existed, so there is nothing to
                // check and the exception is rethrown.
                if (response == null)
                {
                    throw;
                }
                if (!_authenticator.IsUnauthenticated(response))
                {
                    throw;
                }

                // Authenticate and try again - re-create the request and send it again
                response = base.GetResponse(
                    () =>
                    {
                        // A new HttpRequestMessage is built because a message instance cannot be
                        // sent twice; only this one gets Authenticate.
                        var request = createHttpRequestMessage();
                        _authenticator.Authenticate(request);
                        return request;
                    },
                    sendAction
                );

                EnsureSuccessStatusCode(response);
            }

            return response;
        }

        /// <summary>
        /// Builds the message from the status number and reason phrase with the invariant culture,
        /// e.g. 401 Unauthorized gives "Response status code does not indicate success: 401
        /// (Unauthorized).", and attaches the response.
        /// </summary>
        private static void EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new IomHttpRequestException(
                    string.Format(CultureInfo.InvariantCulture, "Response status code does not indicate success: {0} ({1}).",
                    (int)response.StatusCode,
                    response.ReasonPhrase),
                    response
                );
            }
        }
    }
}
