using System;
using System.Net.Http;
using Aras.IOM.OAuth;
using Aras.OAuth.Configuration;

namespace Aras.IOM.ServerExtensions
{
    /// <summary>
    /// Creates impersonation token providers that authenticate the client with a certificate-signed
    /// assertion.
    /// </summary>
    internal class TokenProviderFactory : ITokenProviderFactory
    {
        private readonly ClientConfiguration _config;

        public TokenProviderFactory(ClientConfiguration config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// The interface call goes through the same overload chain, which ends with no back-channel
        /// HttpClient.
        /// </summary>
        ITokenProvider ITokenProviderFactory.CreateImpersonateTokenProvider(string tokenEndpoint, string userName, string database)
        {
            return CreateImpersonateTokenProvider(tokenEndpoint, userName, database);
        }
        internal ITokenProvider CreateImpersonateTokenProvider(string tokenEndpoint, string userName, string db)
        {
            return CreateImpersonateTokenProvider(tokenEndpoint, userName, db, _config);
        }
        internal static ITokenProvider CreateImpersonateTokenProvider(string tokenEndpoint, string userName, string db, ClientConfiguration config)
        {
            return CreateImpersonateTokenProvider(tokenEndpoint, userName, db, config, null);
        }

        internal static ITokenProvider CreateImpersonateTokenProvider(string tokenEndpoint, string userName, string db, ClientConfiguration config, HttpClient client)
        {
            ITokenProvider tokenProvider = null;

            // Only a certificate secret yields a provider. Any other secret type returns null.
            if (config.Secret is CertificateSecret certificateSecret)
            {
                // The lifetime is configured in seconds, so 300 gives a five-minute assertion. The
                // audience is the configured server id.
                var assertionOptions = new JwtBearerClientAssertionProviderOptions()
                {
                    ClientId = config.Id,
                    Audience = config.ServerId,
                    Certificate = certificateSecret.Certificate,
                    AssertionTokenLifetime = TimeSpan.FromSeconds(certificateSecret.AssertionTokenLifetime),
                };
                var assertionProvider = new JwtBearerClientAssertionProvider(assertionOptions);

                var providerOptions = new ImpersonateTokenProviderOptions
                {
                    TokenEndpoint = tokenEndpoint,
                    UserName = userName,
                    Database = db,
                    ClientAssertionProvider = assertionProvider,
                    BackChannelClient = client,
                };
                // BackChannelClient may be null. The chain from the instance methods always passes
                // null.
                tokenProvider = new ImpersonateTokenProvider(providerOptions);
            }

            return tokenProvider;
        }
    }
}
