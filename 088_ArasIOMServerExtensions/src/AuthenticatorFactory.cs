using System;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.IOM.ServerExtensions
{
    /// <summary>
    /// Builds bearer authenticators that impersonate a user. Those built without a caller-supplied
    /// token are cached and reused.
    /// </summary>
    internal class AuthenticatorFactory : IAuthenticatorFactory
    {
        private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
        private readonly ITokenProviderFactory _tokenProviderFactory;
        private readonly IMemoryCache _cache;

        public AuthenticatorFactory(
            IDiscoveryDocumentProvider discoveryDocumentProvider,
            ITokenProviderFactory tokenProviderFactory,
            IMemoryCache cache)
        {
            _discoveryDocumentProvider = discoveryDocumentProvider ?? throw new ArgumentNullException(nameof(discoveryDocumentProvider));
            _tokenProviderFactory = tokenProviderFactory ?? throw new ArgumentNullException(nameof(tokenProviderFactory));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public IAuthenticator CreateImpersonateAuthenticator(string userName, string database, string initialToken)
        {
            IAuthenticator authenticator;

            var disco = _discoveryDocumentProvider.GetDiscoveryDocument();
            string cacheKey = null;

            // Only token-less authenticators are cached, because one built with an initial token
            // carries that caller's own token.
            bool noToken = string.IsNullOrEmpty(initialToken);
            if (noToken)
            {
                // The key parts are upper-cased, so lookups ignore case. A null user name,
                // database or endpoint throws here.
                cacheKey = GetCacheKey(userName, database, disco.TokenEndpoint);
                authenticator = _cache.Get(cacheKey) as IAuthenticator;
                if (authenticator != null)
                {
                    return authenticator;
                }
            }

            var provider = _tokenProviderFactory.CreateImpersonateTokenProvider(disco.TokenEndpoint, userName, database);
            var protocolType = disco.ProtocolType;

            authenticator = new BearerTokenAuthenticator(initialToken, provider, protocolType);

            if (noToken)
            {
                // Set without options gives the entry no expiry, so the authenticator is shared
                // for the life of the cache.
                _cache.Set(cacheKey, authenticator);
            }

            return authenticator;
        }

        /// <summary>
        /// Example: "admin", "Main" and "EP" give "ADMIN|MAIN|EP".
        /// </summary>
        private static string GetCacheKey(string userName, string database, string tokenEndpoint)
        {
            var tokens = new[]
            {
                userName.ToUpperInvariant(),
                database.ToUpperInvariant(),
                tokenEndpoint.ToUpperInvariant(),
            };
            return string.Join("|", tokens);
        }
    }
}
