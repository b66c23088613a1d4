/*
 * Groups the fixed string values of the OAuth model into nested static classes, so callers name a
 * value by path, such as Constants.Oidc.TokenRequest.GrantType, instead of repeating a literal.
 * The nested Oidc class collects parameter, response and algorithm names used on the authorize and
 * token exchanges. Several class names recur at different paths, for example GrantTypes,
 * AuthorizeErrors and PromptModes, so the enclosing class decides which set is meant. Nothing here
 * holds state; every member is a compile-time constant.
 */
namespace Aras.OAuth.Model
{
    internal static class Constants
    {
        /// <summary>
        /// Both paths start with a slash, unlike ProtocolRoutePaths, so TokenConnect is
        /// "/connect/token" while ProtocolRoutePaths.Token is "connect/token"; this matters when
        /// joining either to a base address.
        /// </summary>
        internal static class AudiencePath
        {
            internal const string Resources = "/resources";
            internal const string TokenConnect = "/connect/token";
        }

        internal static class AuthHeaderValues
        {
            /// <summary>
            /// These are complete header values, not bare error codes: the word "Bearer" followed
            /// by an error parameter in quotes.
            /// </summary>
            internal const string InvalidTokenError = "Bearer error=\"invalid_token\"";
            internal const string InvalidRequestError = "Bearer error=\"invalid_request\"";
        }

        /// <summary>
        /// Distinct from Oidc.AuthorizeErrors, which holds only server_error.
        /// </summary>
        internal static class AuthorizeErrors
        {
            internal const string IncompatibleHashUseMd5 = "incompatible_hash_use_md5";
            internal const string IncompatibleHashUseSha256 = "incompatible_hash_use_sha256";
        }

        internal static class Claims
        {
            /// <summary>
            /// UserName has the same value as Oidc.TokenRequest.UserName, and Database the same as
            /// Request.Database; changing one literal does not change the other.
            /// </summary>
            internal const string UserName = "username";
            internal const string Database = "database";
        }

        internal static class DiscoveryDocumentProperties
        {
            internal const string Issuer = "issuer";
            internal const string JwksUri = "jwks_uri";
            internal const string AuthorizationEndpoint = "authorization_endpoint";
            internal const string TokenEndpoint = "token_endpoint";
            internal const string EndSessionEndpoint = "end_session_endpoint";
            internal const string ProtocolVersion = "protocol_version";
            internal const string ProtocolInfo = "protocol_info";

            /// <summary>
            /// Each name lines up with a property of the ProtocolInfo class: ProtocolType,
            /// AuthorizationHeader, WwwAuthenticateHeader and UnauthorizedStatusCode.
            /// </summary>
            internal static class ProtocolInfoProperties
            {
                internal const string ProtocolType = "protocol_type";
                internal const string AuthorizationHeader = "authorization_header";
                internal const string WwwAuthenticateHeader = "www_authenticate_header";
                internal const string UnauthorizedStatusCode = "unauthorized_status_code";
            }
        }

        /// <summary>
        /// Holds only impersonate; authorization_code, password and refresh_token sit in
        /// Oidc.GrantTypes instead.
        /// </summary>
        internal static class GrantTypes
        {
            internal const string Impersonate = "impersonate";
        }

        /// <summary>
        /// Key parameter names: kid is the key identifier and x5t the certificate thumbprint.
        /// </summary>
        internal static class JsonWebKeyParameterNames
        {
            internal const string Kid = "kid";
            internal const string X5t = "x5t";
        }

        /// <summary>
        /// Uses the short claim spellings, so Subject is "sub" and IssuedAt is "iat"; ClientId and
        /// Scope have the same values as the token request fields.
        /// </summary>
        internal static class JwtClaimTypes
        {
            internal const string Audience = "aud";
            internal const string AuthenticationMethod = "amr";
            internal const string AuthenticationTime = "auth_time";
            internal const string ClientId = "client_id";
            internal const string IdentityProvider = "idp";
            internal const string IssuedAt = "iat";
            internal const string JwtId = "jti";
            internal const string Scope = "scope";
            internal const string Subject = "sub";
        }

        internal static class Oidc
        {
            /// <summary>
            /// RS256 is the only algorithm listed.
            /// </summary>
            internal static class Algorithms
            {
                internal static class Asymmetric
                {
                    internal const string RS256 = "RS256";
                }
            }

            internal static class AuthenticationSchemes
            {
                /// <summary>
                /// Capitalized "Bearer" here and in TokenResponse.BearerTokenType, but lowercase in
                /// TokenRequestTypes.Bearer; an ordinal comparison treats them as different.
                /// </summary>
                internal const string AuthorizationHeaderBearer = "Bearer";
            }

            internal static class AuthorizeErrors
            {
                internal const string ServerError = "server_error";
            }

            /// <summary>
            /// UserHint maps to "login_hint", so the member name and the string differ.
            /// </summary>
            internal static class AuthorizeRequest
            {
                internal const string ClientId = "client_id";
                internal const string CodeChallenge = "code_challenge";
                internal const string CodeChallengeMethod = "code_challenge_method";
                internal const string Prompt = "prompt";
                internal const string RedirectUri = "redirect_uri";
                internal const string ResponseMode = "response_mode";
                internal const string ResponseType = "response_type";
                internal const string Scope = "scope";
                internal const string UserHint = "login_hint";
            }

            internal static class AuthorizeResponse
            {
                /// <summary>
                /// Declared public, but the internal enclosing classes still limit access to this
                /// assembly.
                /// </summary>
                public const string Code = "code";
                public const string Error = "error";
                public const string ErrorDescription = "error_description";
            }

            internal static class ClientAssertionTypes
            {
                /// <summary>
                /// A URN value rather than a short name, unlike the other constants here.
                /// </summary>
                internal const string JwtBearer = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
            }

            internal static class CodeChallengeMethods
            {
                /// <summary>
                /// Uppercase S256, the method value for a SHA-256 code challenge; no other method
                /// is listed.
                /// </summary>
                internal const string Sha256 = "S256";
            }

            internal static class GrantTypes
            {
                internal const string AuthorizationCode = "authorization_code";
                internal const string Password = "password";
                internal const string RefreshToken = "refresh_token";
            }

            /// <summary>
            /// Distinct from the outer Constants.PromptModes, which holds only "silent".
            /// </summary>
            internal static class PromptModes
            {
                internal const string None = "none";
                internal const string Login = "login";
                internal const string SelectAccount = "select_account";
            }

            internal static class ResponseModes
            {
                internal const string FormPost = "form_post";
                internal const string Query = "query";
            }

            internal static class ResponseTypes
            {
                internal const string Code = "code";
            }

            internal static class TokenRequest
            {
                internal const string ClientAssertion = "client_assertion";
                internal const string ClientAssertionType = "client_assertion_type";
                internal const string ClientId = "client_id";
                internal const string Code = "code";
                internal const string CodeVerifier = "code_verifier";
                internal const string GrantType = "grant_type";
                internal const string Password = "password";
                internal const string RedirectUri = "redirect_uri";
                internal const string Scope = "scope";
                internal const string UserName = "username";
                internal const string RefreshToken = "refresh_token";
            }

            internal static class TokenRequestTypes
            {
                internal const string Bearer = "bearer";
            }

            /// <summary>
            /// Error and ErrorDescription have the same strings as in AuthorizeResponse.
            /// </summary>
            internal static class TokenResponse
            {
                internal const string AccessToken = "access_token";
                internal const string BearerTokenType = "Bearer";
                internal const string Error = "error";
                internal const string ErrorDescription = "error_description";
                internal const string ExpiresIn = "expires_in";
                internal const string IdentityToken = "id_token";
                internal const string RefreshToken = "refresh_token";
                internal const string TokenType = "token_type";
                internal const string Scope = "scope";
            }
        }

        internal static class PromptModes
        {
            internal const string Silent = "silent";
        }

        internal static class ProtocolRoutePaths
        {
            /// <summary>
            /// Relative paths with no leading slash; Jwks extends DiscoveryConfiguration by one
            /// segment. DiscoveryConfiguration and Jwks are public and the rest internal, but the
            /// internal enclosing class keeps all of them within the assembly.
            /// </summary>
            public const string DiscoveryConfiguration = ".well-known/openid-configuration";
            public const string Jwks = ".well-known/openid-configuration/jwks";
            internal const string Authorize = "connect/authorize";
            internal const string Token = "connect/token";
            internal const string EndSession = "connect/endsession";
        }

        /// <summary>
        /// Extra request field names beyond those in Oidc.TokenRequest.
        /// </summary>
        internal static class Request
        {
            internal const string Database = "database";
            internal const string AuthenticationType = "authentication_type";
        }

        internal static class Scopes
        {
            /// <summary>
            /// Innovator is capitalized while OfflineAccess is lowercase, and
            /// InnovatorServer.Authenticate joins two words with a colon.
            /// </summary>
            internal const string Innovator = "Innovator";
            internal const string OfflineAccess = "offline_access";

            internal static class InnovatorServer
            {
                internal const string Authenticate = "InnovatorServer:Authenticate";
            }
        }
        
    }
}
