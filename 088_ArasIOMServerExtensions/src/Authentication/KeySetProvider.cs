/*
 * Fetches a JSON Web Key Set as a raw string. The GET goes through the injected HttpClient when
 * one was given; otherwise a short-lived client is built on a handler from
 * ApplicationRequestProvider. The response must have a success status and non-blank content before
 * its body is returned, and each failure is an InvalidOperationException.
 */
using Aras.Net;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.IOM.ServerExtensions.Authentication
{
    internal class KeySetProvider : IKeySetProvider
    {
        private readonly HttpClient _client;

        /// <summary>
        /// A null client, the default, makes every request build and dispose its own client and
        /// handler.
        /// </summary>
        internal KeySetProvider(HttpClient client = null)
        {
            _client = client;
        }

        public async Task<string> GetKeySetAsync(Uri jwksUri, CancellationToken cancellationToken = default)
        {
            return await ParseJwksResponseAsync(await SendJwksRequestAsync(jwksUri, cancellationToken).ConfigureAwait(false)).ConfigureAwait(false);
        }
        private async Task<HttpResponseMessage> SendJwksRequestAsync(Uri jwksUri, CancellationToken cancellationToken)
        {
            var clientHandler = _client;
            if (clientHandler == null)
            {
                using (var handler = CreateHttpClientHandler(jwksUri))
                {
                    using (clientHandler = new HttpClient(handler))
                    {
                        // GetAsync buffers the body by default, so ParseJwksResponseAsync can
                        // still read it after this client and handler are disposed.
                        return await clientHandler.GetAsync(jwksUri, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            return await clientHandler.GetAsync(jwksUri, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<string> ParseJwksResponseAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // A 404 gives "(404)" followed by the reason phrase.
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot get key set: ({(int)response.StatusCode}) {response.ReasonPhrase}."));
            }
            if (response.Content == null)
            {
                throw new InvalidOperationException("Cannot get key set: Response content is null.");
            }
            var keySet = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Whitespace-only bodies are rejected as well as empty ones.
            if (string.IsNullOrWhiteSpace(keySet))
            {
                throw new InvalidOperationException("Cannot get key set: Response content is empty.");
            }
            return keySet;
        }

        private static HttpClientHandler CreateHttpClientHandler(Uri requestUrl)
        {
            return ApplicationRequestProvider.Instance.GetWebRequestHandler(requestUrl, CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider());
        }
    }
}
