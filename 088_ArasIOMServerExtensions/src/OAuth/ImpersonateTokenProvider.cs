using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Aras.Net;
using Newtonsoft.Json.Linq;

namespace Aras.IOM.OAuth
{
    /// <summary>
    /// Asks the token endpoint for a token of the "impersonate" grant for a user and database; the
    /// client proves itself with a signed assertion. Each call asks for a new token.
    /// </summary>
    internal class ImpersonateTokenProvider : ITokenProvider
    {
        private readonly ImpersonateTokenProviderOptions _options;

        internal ImpersonateTokenProvider(ImpersonateTokenProviderOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var tokenEndpoint = new Uri(_options.TokenEndpoint);
            var assertionProvider = _options.ClientAssertionProvider;
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "impersonate",
                ["username"] = _options.UserName,
                ["database"] = _options.Database,
                ["client_id"] = assertionProvider.ClientId,
                ["client_assertion_type"] = JwtBearerClientAssertionProvider.AssertionType,
                ["client_assertion"] = assertionProvider.CreateAssertion(),
            };

            return await RequestTokenAsync(tokenEndpoint, form, _options.BackChannelClient, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the grant's form to the token endpoint (through the back channel client when one
        /// is given) and answers the access token; a refusal throws with the endpoint's error.
        /// </summary>
        internal static async Task<string> RequestTokenAsync(Uri tokenEndpoint, Dictionary<string, string> form, HttpClient backChannelClient, CancellationToken cancellationToken)
        {
            string content;
            HttpResponseMessage response;
            using (var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint) { Content = new FormUrlEncodedContent(form) })
            {
                if (backChannelClient == null)
                {
                    using (var handler = ApplicationRequestProvider.Instance.GetWebRequestHandler(tokenEndpoint, CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider()))
                    using (var client = new HttpClient(handler))
                    {
                        response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    response = await backChannelClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
            }
            using (response)
            {
                content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            }

            JObject json = null;
            try
            {
                json = JObject.Parse(content);
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            var accessToken = (string)json?["access_token"];
            if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(accessToken))
            {
                // Example: "Cannot get access token from '.../connect/token': (400) invalid_request Missing username parameter."
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Cannot get access token from '{tokenEndpoint}': ({(int)response.StatusCode}) {(string)json?["error"]} {(string)json?["error_description"]}").TrimEnd());
            }
            return accessToken;
        }
    }
}
