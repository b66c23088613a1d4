using Aras.IOM.OAuth;

namespace Aras.IOM
{
    public static class IomFactory
    {
        public static Innovator CreateInnovator(IServerConnection serverConnection)
        {
            return new Innovator(serverConnection);
        }

        /// <summary>
        /// A connection that sends a bearer token from the provider; the token names the database.
        /// </summary>
        public static HttpServerConnection CreateHttpServerConnection(string innovatorServerUrl, ITokenProvider tokenProvider, ProtocolType protocolType)
        {
            return new HttpServerConnection(innovatorServerUrl, tokenProvider, protocolType, null, null);
        }
    }
}
