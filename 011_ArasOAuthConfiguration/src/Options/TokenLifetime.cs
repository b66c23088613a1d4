/*
 * Holds the token and refresh token lifetime defaults. For example, the sliding lifetime of
 * 1296000 is half the absolute lifetime of 2592000. Refresh tokens default to one-time use with
 * absolute expiration.
 */
namespace Aras.OAuth.Configuration.Options {
    class TokenLifetime {

        public int AccessTokenLifetime { get; set; } = 3600;

        public int AuthorizationCodeLifetime { get; set; } = 300;

        public int IdentityTokenLifetime { get; set; } = 300;

        public bool RefreshTokenAbsoluteExpiration { get; set; } = true;

        public int RefreshTokenAbsoluteLifetime { get; set; } = 2592000;

        public bool RefreshTokenOneTimeOnly { get; set; } = true;

        public int RefreshTokenSlidingLifetime { get; set; } = 1296000;
    }
}
