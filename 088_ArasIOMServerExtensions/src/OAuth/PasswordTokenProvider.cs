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

            return await ImpersonateTokenProvider.RequestTokenAsync(tokenEndpoint, form, null, cancellationToken).ConfigureAwait(false);
        }
    }
}
