using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM.ServerExtensions.Extensions
{
    internal static class ServerConnectionBaseExtensions
    {
        public static void SetAuthenticatedRequestSender(this ServerConnectionBase connection,
            ITokenProvider tokenProvider, ProtocolType protocolType, string initialToken)
        {
            // Only a RequestSender, or a subtype of it, is replaced. Any other sender is left
            // untouched.
            if (connection.RequestSender is RequestSender)
            {
                connection.RequestSender = new AuthenticatedRequestSender(new BearerTokenAuthenticator(initialToken, tokenProvider, protocolType));
            }
        }
    }
}
