using System;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.Authentication.Extensions;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Aras.Utils;

namespace Aras.IOM.ServerExtensions.Authentication
{
    /// <summary>
    /// 	This class will pre-populate the connection with credential information against an ID Token implementing the Bearer scheme.
    /// </summary>
    internal class BearerTokenAuthenticator : AuthenticatorBase
    {
        /// <summary>
        /// Holds the current token. PreAuthenticate reuses it, and Authenticate replaces it.
        /// </summary>
        private readonly BearerTokenStorage _tokenStorage;
        /// <summary>
        /// Null when the provider has no session support.
        /// </summary>
        private readonly ITokenProviderSession _tokenProviderSession;
        /// <summary>
        /// Supplies the header name and the unauthorized status code for the chosen protocol type.
        /// </summary>
        private readonly ProtocolInfo _protocolInfo;

        /// <summary>
        /// Initializes a new instance of the BearerTokenAuthenticator class for use with a request sent over an HttpWebRequest.
        /// </summary>
        /// <param name="tokenProvider">A TokenProvider instance that will manage or provide the current token.</param>
        /// <param name="protocolType">Defines http-protocol for token request.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when the tokenProvider argument is null.
        /// </exception>
        internal BearerTokenAuthenticator(ITokenProvider tokenProvider, ProtocolType protocolType)
        {
            if (tokenProvider == null)
            {
                throw new ArgumentNullException("tokenProvider");
            }

            _tokenStorage = new BearerTokenStorage(tokenProvider);
            // The cast yields null when the provider does not implement ITokenProviderSession,
            // which turns session support off.
            _tokenProviderSession = tokenProvider as ITokenProviderSession;
            _protocolInfo = ProtocolInfo.Get(protocolType);
            TokenProvider = tokenProvider;
        }

        internal BearerTokenAuthenticator(string initialToken, ITokenProvider tokenProvider, ProtocolType protocolType)
        {
            if (tokenProvider == null)
            {
                throw new ArgumentNullException("tokenProvider");
            }

            // The initial token is used until a renewal is forced, or until a renewal returns a
            // new value.
            _tokenStorage = new BearerTokenStorage(initialToken, tokenProvider);
            _tokenProviderSession = tokenProvider as ITokenProviderSession;
            _protocolInfo = ProtocolInfo.Get(protocolType);
            TokenProvider = tokenProvider;
        }

        internal ITokenProvider TokenProvider { get; }

        /// <summary>
        /// Adds an Authorization header to the request using the available token.
        /// </summary>
        /// <param name="request">The request to be modified before being sent.</param>
        public override void PreAuthenticate(System.Net.HttpWebRequest request)
        {
            // Reuses the stored token. The provider is called only when no token is stored yet.
            Authenticate(request, _tokenStorage.GetAccessToken(false));
        }

        /// <summary>
        /// Adds an Authorization header to the request using the available token.
        /// </summary>
        /// <param name="requestMessageProperty">The request message property to be modified before being sent.</param>
        public override void PreAuthenticate(HttpRequestMessageProperty requestMessageProperty)
        {
            Authenticate(requestMessageProperty, _tokenStorage.GetAccessToken(false));
        }

        /// <summary>
        /// Adds an Authorization header to the request using the available token.
        /// </summary>
        /// <param name="requestMessage">The request message to be modified before being sent.</param>
        public override void PreAuthenticate(HttpRequestMessage requestMessage)
        {
            Authenticate(requestMessage, _tokenStorage.GetAccessToken(false));
        }

        /// <summary>
        /// Gets the auth headers.
        /// </summary>
        /// <returns>IList.</returns>
        public override List<IClientData> GetAuthHeaders()
        {
            // A single entry carrying the same header value that PreAuthenticate would add.
            var headers = new List<IClientData>
            {
                new HeaderClientData(_protocolInfo.AuthorizationHeader, BuildBearerToken(_tokenStorage.GetAccessToken(false)))
            };

            return headers;
        }

        /// <summary>
        /// Determines whether the specified response is unauthenticated.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns><c>true</c> if the specified response is unauthenticated; otherwise, <c>false</c>.</returns>
        public override bool IsUnauthenticated(HttpWebResponse response)
        {
            // Compared with the protocol's unauthorized code rather than a fixed 401. The enum is
            // cast to int for the comparison.
            return (int)response.StatusCode == _protocolInfo.UnauthorizedStatusCode;
        }

        /// <summary>
        /// Determines whether the specified response is unauthenticated.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns><c>true</c> if the specified response is unauthenticated; otherwise, <c>false</c>.</returns>
        public override bool IsUnauthenticated(HttpResponseMessage response)
        {
            return (int)response.StatusCode == _protocolInfo.UnauthorizedStatusCode;
        }

        /// <summary>
        /// Authenticates an HttpWebRequest by adding an Authorization header with a new token obtained from the TokenProvider.
        /// </summary>
        /// <param name="request">The request to be modified before being sent.</param>
        /// <exception cref="System.OperationCanceledException">
        /// Thrown if the token provider throws an OperationCanceledException.
        /// </exception>
        public override void Authenticate(System.Net.HttpWebRequest request)
        {
            // Forces a fresh token from the provider, for use after an unauthenticated response.
            // Provider exceptions propagate to the caller.
            Authenticate(request, _tokenStorage.GetAccessToken(true));
        }

        /// <summary>
        /// Authenticate the specified request.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="token">Token.</param>
        private void Authenticate(HttpWebRequest request, string token)
        {
            // The header name comes from the protocol, so it need not be Authorization.
            request.Headers.Add(_protocolInfo.AuthorizationHeader, BuildBearerToken(token));
        }

        /// <summary>
        /// Authenticate the specified requestMessageProperty, and token.
        /// </summary>
        /// <param name="requestMessageProperty">Request message property.</param>
        /// <param name="token">Token.</param>
        private void Authenticate(HttpRequestMessageProperty requestMessageProperty, string token)
        {
            requestMessageProperty.Headers.Add(_protocolInfo.AuthorizationHeader, BuildBearerToken(token));
        }

        /// <summary>
        /// Build of the bearer token.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">
        /// token
        /// </exception>
        private static string BuildBearerToken(string token)
        {
            // Rejects null and empty tokens, including a null returned by the provider, before any
            // header is written.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Token value can not be null or empty.");
            }

            // Example: token "abc" gives "Bearer abc".
            return "Bearer " + token;
        }

        /// <summary>
        /// Authenticates an HttpRequestMessageProperty by adding an Authorization header with a new token obtained from the TokenProvider.
        /// </summary>
        /// <param name="requestMessageProperty">The request to be modified before being sent.</param>
        /// <exception cref="System.OperationCanceledException">
        /// Thrown if the token provider throws an OperationCanceledException.
        /// </exception>
        public override void Authenticate(System.ServiceModel.Channels.HttpRequestMessageProperty requestMessageProperty)
        {
            Authenticate(requestMessageProperty, _tokenStorage.GetAccessToken(true));
        }

        /// <summary>
        /// Authenticate the specified requestMessage, and token.
        /// </summary>
        /// <param name="requestMessage">Request message.</param>
        /// <param name="token">Token.</param>
        private void Authenticate(HttpRequestMessage requestMessage, string token)
        {
            requestMessage.Headers.Add(_protocolInfo.AuthorizationHeader, BuildBearerToken(token));
        }

        /// <summary>
        /// Authenticates an HttpRequestMessage by adding an Authorization header with a new token obtained from the TokenProvider.
        /// </summary>
        /// <param name="requestMessage">The request message to be modified before being sent.</param>
        /// <exception cref="System.OperationCanceledException">
        /// Thrown if the token provider throws an OperationCanceledException.
        /// </exception>
        public override void Authenticate(HttpRequestMessage requestMessage)
        {
            Authenticate(requestMessage, _tokenStorage.GetAccessToken(true));
        }

        /// <summary>
        /// Creates an authorization session.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async override Task LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Delegates to the provider's session when one is present. Otherwise the base throws
            // NotSupportedException.
            if (SupportsAuthorizationSession)
            {
                await _tokenProviderSession.LoginAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await base.LoginAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Closes current authorization session.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async override Task LogoutAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Follows the same rule as LoginAsync.
            if (SupportsAuthorizationSession)
            {
                await _tokenProviderSession.LogoutAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await base.LogoutAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        public override bool SupportsAuthorizationSession
        {
            get
            {
                // True only when the provider implements ITokenProviderSession.
                return _tokenProviderSession != null;
            }
        }

        /// <summary>
        /// This object handles the currently stored token, and requests a new token if it is unavailable early on, or an older token fails during the transaction.
        /// </summary>
        private class BearerTokenStorage
        {
            #region Private Fields.

            /// <summary>
            /// Only null counts as having no token. An empty stored token is returned as it is.
            /// </summary>
            private string _lastToken;
            private readonly ITokenProvider _tokenProvider;

            #endregion Private Fields.

            #region Internal Constructors

            /// <summary>
            /// Initializes a new instance of the BearerTokenStorage class with no initial token.
            /// </summary>
            /// <param name="tokenProvider">
            /// The TokenProvider instance, which will provide further tokens against the database as necessary.
            /// </param>
            internal BearerTokenStorage(ITokenProvider tokenProvider)
            {
                _tokenProvider = tokenProvider;
            }

            /// <summary>
            /// Initializes a new instance of the BearerTokenStorage class with an initial token.
            /// </summary>
            /// <param name="initialToken">The initial token.</param>
            /// <param name="tokenProvider">The token provider.</param>
            internal BearerTokenStorage(string initialToken, ITokenProvider tokenProvider)
                : this(tokenProvider)
            {
                _lastToken = initialToken;
            }

            #endregion Internal Constructors

            #region Internal Methods

            /// <summary>
            /// Gets the last token.
            /// </summary>
            /// <param name="forceRenew">
            /// if set to <c>true</c>, the BearerTokenStorage instance will force a new token to be obtained from the token provider, otherwise the most recent token will be returned, and the token provider only used if no token is available.
            /// </param>
            /// <returns>A string containing the most recent token.</returns>
            internal string GetAccessToken(bool forceRenew)
            {
                // Reads the field once, so the value that is checked is the same value that is
                // returned.
                var token = _lastToken;

                if (token == null || forceRenew)
                {
                    // The result replaces the stored token even when it is null, so the next call
                    // asks the provider again.
                    token = _tokenProvider.GetAccessToken();
                    _lastToken = token;
                }

                return token;
            }

            #endregion Internal Methods
        }
    }
}
