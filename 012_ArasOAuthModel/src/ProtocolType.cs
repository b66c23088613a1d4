/*
 * Pairs each protocol type with its header names and unauthorized status code. ProtocolInfo keeps
 * one shared instance per type, built once in the static constructor, and Get maps an enum value
 * to that instance.
 */
namespace Aras.OAuth.Model
{
    internal enum ProtocolType
    {
        /// <summary>
        /// Represented by OAuth 2.0 specification.
        /// </summary>
        Standard,

        Custom,

        /// <summary>
        /// Another name of Standard, as in the object model's enum.
        /// </summary>
        OAuth = Standard,
    }

    internal class ProtocolInfo
    {
        private ProtocolInfo() { }

        /// <summary>
        /// The private constructor and private setters mean these two are the only instances, so
        /// they can be compared by reference.
        /// </summary>
        static ProtocolInfo()
        {
            Standard = CreateStandard();
            Custom = CreateCustom();
        }

        internal ProtocolType ProtocolType { get; private set; }
        internal string AuthorizationHeader { get; private set; }
        internal string WwwAuthenticateHeader { get; private set; }
        internal int UnauthorizedStatusCode { get; private set; }

        internal static ProtocolInfo Standard { get; }
        internal static ProtocolInfo Custom { get; }

        private static ProtocolInfo CreateStandard()
        {
            return new ProtocolInfo
            {
                ProtocolType = ProtocolType.Standard,
                AuthorizationHeader = "Authorization",
                UnauthorizedStatusCode = 401,
                WwwAuthenticateHeader = "WWW-Authenticate",
            };
        }

        private static ProtocolInfo CreateCustom()
        {
            // Same shape as Standard, but with X-Aras- header names and status 498 in place of
            // 401.
            return new ProtocolInfo
            {
                ProtocolType = ProtocolType.Custom,
                AuthorizationHeader = "X-Aras-Authorization",
                UnauthorizedStatusCode = 498,
                WwwAuthenticateHeader = "X-Aras-WWW-Authenticate",
            };
        }

        internal static ProtocolInfo Get(ProtocolType type)
        {
            // Because OAuth equals Standard, Get(ProtocolType.OAuth) returns Standard; any value
            // other than 0 or 1, such as a cast 5, throws.
            if (type == Standard.ProtocolType)
            {
                return Standard;
            }
            else if (type == Custom.ProtocolType)
            {
                return Custom;
            }

            throw new System.ArgumentOutOfRangeException(nameof(type));
        }
    }
}
