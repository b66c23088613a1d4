/*
 * Creates HTTP connections to the server that always use the UTC time zone. A connection either
 * logs in with the user's password or impersonates the user through a token provider built from
 * the discovery document's token endpoint. Callers choose between the two by whether a password is
 * available.
 */
using Aras.IOM;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.IOM.ServerExtensions.ServerConnection;

namespace Aras.Server.Conversion.Activities
{
    internal class UtcHttpServerConnectionFactory : IUtcHttpServerConnectionFactory
    {
        private const string UtcTimeZone = "UTC";

        private readonly IDiscoveryDocumentProvider _discoveryDocumentProvider;
        private readonly ITokenProviderFactory _tokenProviderFactory;

        public UtcHttpServerConnectionFactory(
            IDiscoveryDocumentProvider discoveryDocumentProvider, 
            ITokenProviderFactory tokenProviderFactory)
        {
            _discoveryDocumentProvider = discoveryDocumentProvider;
            _tokenProviderFactory = tokenProviderFactory;
        }

        public HttpServerConnection CreateByPassword(string innovatorServerUrl, string database, string userName, 
            string userPassword)
        {
            return new InternalHttpServerConnection(innovatorServerUrl, database, userName, userPassword, null, UtcTimeZone);
        }

        /// <summary>
        /// The discovery document is fetched on each call, and the impersonation token provider is
        /// tied to the given user and database; the optional initial token is passed to the
        /// connection alongside it.
        /// </summary>
        public HttpServerConnection Create(string innovatorServerUrl, string database, string userName, string initialToken = null)
        {
            DiscoveryDocument discoveryDocument = _discoveryDocumentProvider.GetDiscoveryDocument();
            ITokenProvider tokenProvider = _tokenProviderFactory.CreateImpersonateTokenProvider(
                discoveryDocument.TokenEndpoint, userName, database);

            return new InternalHttpServerConnection(innovatorServerUrl, database, tokenProvider, discoveryDocument.ProtocolType, null, 
                UtcTimeZone, initialToken);
        }
    }
}
