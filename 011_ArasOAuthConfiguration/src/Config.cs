/*
 * Holds the string keys used for OAuth configuration, the two ways a certificate can be sourced,
 * and the default assertion lifetime. The ConfigurationKeys section names are PascalCase, while
 * the other keys are camelCase. TokenValidationOptionsValidator uses
 * ConfigurationKeys.TokenValidation as the options name in its exceptions. The options classes use
 * JwtBearerAssertionType and AssertionTokenLifetimeDefaultValue as default values and as
 * comparison values.
 */
namespace Aras.OAuth.Configuration {
    /// <summary>
    /// A certificate comes either from a file or from a certificate store. No other source exists,
    /// so adding one means adding a member here.
    /// </summary>
    enum CertificateSourceType {
        File,
        CertificateStore
    }

    static class Constants {
        /// <summary>
        /// These are section names. TokenValidation is passed as the options name when token
        /// validation fails, so renaming it changes what those failures report.
        /// </summary>
        internal static class ConfigurationKeys {
            internal const string OAuthServer = "OAuthServer";
            internal const string OAuthClient = "OAuthClient";
            internal const string TokenValidation = "TokenValidation";
        }

        /// <summary>
        /// These are keys for individual settings. Only the string values matter; keep their
        /// spelling exact wherever they are matched.
        /// </summary>
        internal const string OAuth = "oauth";

        internal const string Enabled = "enabled";
        internal const string Server = "server";
        internal const string ServerId = "serverId";
        internal const string TokenSigning = "tokenSigning";
        internal const string TokenValidation = "tokenValidation";
        internal const string Cache = "cache";
        internal const string Duration = "duration";
        internal const string ClockSkew = "clockSkew";
        internal const string RequiredScopes = "requiredScopes";
        internal const string OnUrl = "onUrl";
        internal const string OnSoapAction = "onSoapAction";
        internal const string Certificate = "certificate";
        internal const string SourceType = "sourceType";
        internal const string FilePath = "filePath";
        internal const string Password = "password";
        internal const string StoreLocation = "storeLocation";
        internal const string StoreName = "storeName";
        internal const string FindType = "findType";
        internal const string FindValue = "findValue";
        internal const string ValidOnly = "validOnly";
        internal const string Scopes = "scopes";
        internal const string Scope = "scope";
        internal const string Name = "name";
        internal const string RedirectUri = "redirectUri";
        internal const string RedirectUris = "redirectUris";
        internal const string PostLogoutRedirectUris = "postLogoutRedirectUris";
        internal const string FrontChannelLogoutUri = "frontChannelLogoutUri";
        internal const string BackChannelLogoutUri = "backChannelLogoutUri";
        /// <summary>
        /// The constant name is spelled RequirePKCE, but the key it holds is "requirePkce".
        /// </summary>
        internal const string RequirePKCE = "requirePkce";

        internal const string Discovery = "discovery";
        internal const string ServerLocations = "serverLocations";
        internal const string ServerLocation = "serverLocation";
        internal const string Url = "url";

        internal const string Client = "client";
        internal const string Id = "id";
        internal const string Secret = "secret";
        internal const string ClientRegistries = "clientRegistries";
        internal const string ClientRegistry = "clientRegistry";

        internal const string TokenLifetime = "tokenLifetime";
        internal const string AssertionTokenLifetime = "assertionTokenLifetime";
        internal const string AccessTokenLifetime = "accessTokenLifetime";
        internal const string IdentityTokenLifetime = "identityTokenLifetime";
        internal const string AuthorizationCodeLifetime = "authorizationCodeLifetime";
        internal const string Secrets = "secrets";
        internal const string Value = "value";
        internal const string Type = "type";
        internal const string AllowedScopes = "allowedScopes";
        internal const string AllowedGrantTypes = "allowedGrantTypes";
        internal const string GrantType = "grantType";
        internal const string Origin = "origin";
        internal const string AllowedCorsOrigins = "allowedCorsOrigins";
        internal const string RefreshTokenAbsoluteLifetime = "refreshTokenAbsoluteLifetime";
        internal const string RefreshTokenSlidingLifetime = "refreshTokenSlidingLifetime";
        internal const string RefreshTokenAbsoluteExpiration = "refreshTokenAbsoluteExpiration";
        internal const string RefreshTokenOneTimeOnly = "refreshTokenOneTimeOnly";
        internal const string AuthenticationCookie = "authenticationCookie";
        internal const string CookieName = "cookieName";
        internal const string CookieLifetime = "cookieLifetime";
        internal const string CookieAbsoluteExpiration = "cookieAbsoluteExpiration";

        /// <summary>
        /// Secret.Type defaults to this URN. The post-configure classes attach a lazily loaded
        /// certificate only to secrets whose Type equals it under C# string ==, which is an
        /// ordinal, case-sensitive comparison.
        /// </summary>
        internal const string JwtBearerAssertionType = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";

        /// <summary>
        /// Secret.AssertionLifetime starts at this value, 300.
        /// </summary>
        internal const int AssertionTokenLifetimeDefaultValue = 300;
    }
}
