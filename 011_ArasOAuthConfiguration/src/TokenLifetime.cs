/*
 * Immutable set of token lifetime values and refresh token flags, filled once by the constructor.
 */
namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Specifies an access token, an authorization code and a refresh token settings.
    /// </summary>
    internal class TokenLifetime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenLifetime"/> class.
        /// </summary>
        internal TokenLifetime(
            int accessTokenLifetime,
            int assertionTokenLifetime = 300,
            int identityTokenLifetime = 300,
            int authorizationCodeLifetime = 300,
            int refreshTokenAbsoluteLifetime = 2592000,
            int refreshTokenSlidingLifetime = 1296000,
            bool refreshTokenAbsoluteExpiration = true,
            bool refreshTokenOneTimeOnly = true)
        {
            // Every parameter except the access token lifetime has a default. The assertion,
            // identity token and authorization code lifetimes default to 300; the absolute refresh
            // lifetime defaults to 2592000 and the sliding one to half that, 1296000; both flags
            // default to true. ConfigurationReader and ServiceCollectionExtensions pass all eight
            // values, so the defaults apply only to calls that omit them.
            AccessTokenLifetime = accessTokenLifetime;
            AssertionTokenLifetime = assertionTokenLifetime;
            IdentityTokenLifetime = identityTokenLifetime;
            AuthorizationCodeLifetime = authorizationCodeLifetime;
            RefreshTokenAbsoluteLifetime = refreshTokenAbsoluteLifetime;
            RefreshTokenSlidingLifetime = refreshTokenSlidingLifetime;
            RefreshTokenAbsoluteExpiration = refreshTokenAbsoluteExpiration;
            RefreshTokenOneTimeOnly = refreshTokenOneTimeOnly;
        }

        internal int AccessTokenLifetime { get; }

        internal int AssertionTokenLifetime { get; }

        internal int IdentityTokenLifetime { get; }

        internal int AuthorizationCodeLifetime { get; }

        internal int RefreshTokenAbsoluteLifetime { get; }

        internal int RefreshTokenSlidingLifetime { get; }

        internal bool RefreshTokenAbsoluteExpiration { get; }

        internal bool RefreshTokenOneTimeOnly { get; }
    }
}
