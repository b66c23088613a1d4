/*
 * Holds the shared string keys. It has the short JWT form and the long URI form of the
 * identity-provider claim type, and the authentication type name. It also has the
 * HttpContext.Items keys through which the validation middlewares and the JwtBearer event hand the
 * raw token, protocol type, validation info and resulting identity to each other.
 */
using Microsoft.AspNetCore.Authentication;

using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    internal static class Constants
    {
        internal static class JwtClaimTypes
        {
            internal static string IdentityProviderShortKey {
                get {
                    return "idp";
                }
            }
            internal static string IdentityProviderLongKey {
                get {
                    return "http://schemas.microsoft.com/identity/claims/identityprovider";
                }
            }
        }

        internal static class AuthenticationType
        {
            internal const string Jwt = "JWT";
        }

        internal static class OwinEnvironment
        {
            internal const string ProtocolType = "aras:oauth:ProtocolType";
            internal const string Token = "aras:oauth:Token";
            internal const string TokenValidationInfo = "aras:oauth:TokenValidationInfo";
            internal const string BearerIdentity = "aras:oauth:BearerIdentity";
        }
    }
}
