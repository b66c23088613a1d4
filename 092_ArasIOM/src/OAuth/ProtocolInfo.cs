/*
 * Two fixed instances pair each protocol type with its header names and unauthorized status code.
 * Get picks the instance that matches a protocol type.
 */
namespace Aras.IOM.OAuth
{
    /// <summary>
    /// The header names and the unauthorized status code of one protocol type.
    /// </summary>
    public class ProtocolInfo
    {
        private ProtocolInfo(ProtocolType protocolType, string authorizationHeader, string wwwAuthenticateHeader, int unauthorizedStatusCode)
        {
            ProtocolType = protocolType;
            AuthorizationHeader = authorizationHeader;
            WwwAuthenticateHeader = wwwAuthenticateHeader;
            UnauthorizedStatusCode = unauthorizedStatusCode;
        }

        public static ProtocolInfo Standard { get; } = new ProtocolInfo(ProtocolType.Standard, "Authorization", "WWW-Authenticate", 401);

        /// <summary>
        /// Uses X-Aras- prefixed headers and status 498 instead of the usual Authorization headers
        /// and 401.
        /// </summary>
        public static ProtocolInfo Custom { get; } = new ProtocolInfo(ProtocolType.Custom, "X-Aras-Authorization", "X-Aras-WWW-Authenticate", 498);

        public ProtocolType ProtocolType { get; }

        public string AuthorizationHeader { get; }

        public string WwwAuthenticateHeader { get; }

        public int UnauthorizedStatusCode { get; }

        public static ProtocolInfo Get(ProtocolType protocolType)
        {
            // Any value other than Custom, including an undefined number cast from the discovery
            // document, gives Standard.
            return protocolType == ProtocolType.Custom ? Custom : Standard;
        }
    }
}
