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
    /// Asks the token endpoint for a token of the "password" grant for a user, password and
    /// database. Each call asks for a new token.
    /// </summary>
    internal class PasswordTokenProvider : ITokenProvider
    {
        private readonly PasswordTokenProviderOptions _options;

        internal PasswordTokenProvider(PasswordTokenProviderOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var tokenEndpoint = new Uri(_options.TokenEndpoint);
            var form = new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = _options.UserName,
                ["password"] = _options.Password,
                ["database"] = _options.Database,
                ["client_id"] = _options.ClientId,
            };

            using (var handler = ApplicationRequestProvider.Instance.GetWebRequestHandler(tokenEndpoint, CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider()))
            using (var client = new HttpClient(handler))
            using (var response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form), cancellationToken).ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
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
                    throw new InvalidOperationException(FormattableString.Invariant(
                        $"Cannot get access token from '{tokenEndpoint}': ({(int)response.StatusCode}) {(string)json?["error"]} {(string)json?["error_description"]}").TrimEnd());
                }
                return accessToken;
            }
        }
    }
}
