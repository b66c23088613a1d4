using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM.ServerExtensions.ServerConnection
{
    /// <summary>
    /// Exposes the base connection's three setups: a token provider, a password, or a token
    /// provider with an initial token.
    /// </summary>
    internal class InternalHttpServerConnection : HttpServerConnection
    {
        public InternalHttpServerConnection(string innovatorServerUrl, ITokenProvider tokenProvider, ProtocolType protocolType, string culture, string timeZone) : base(innovatorServerUrl, tokenProvider, protocolType, culture, timeZone)
        {
        }
        public InternalHttpServerConnection(string innovatorServerUrl, string database, string userName, string password, string culture, string timeZone) : base(innovatorServerUrl, database, userName, password, culture, timeZone)
        {
        }
        /// <summary>
        /// The initial token is sent first. The provider is asked for a token only when a renewal
        /// is forced.
        /// </summary>
        public InternalHttpServerConnection(string innovatorServerUrl, string database, ITokenProvider tokenProvider, ProtocolType protocolType, string culture, string timeZone, string initialToken) : base(innovatorServerUrl, database, new BearerTokenAuthenticator(initialToken, tokenProvider, protocolType), culture, timeZone)
        {
        }
    }
}
