namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// The sign-in cookie of the OAuth server; the session-check and external sign-in cookies are
    /// named after it.
    /// </summary>
    internal class AuthenticationCookie
    {
        internal AuthenticationCookie(string cookieName, int cookieLifetime, bool cookieAbsoluteExpiration)
        {
            CookieName = cookieName;
            CookieLifetime = cookieLifetime;
            CookieAbsoluteExpiration = cookieAbsoluteExpiration;
        }

        internal string CookieName { get; }

        /// <summary>
        /// Seconds.
        /// </summary>
        internal int CookieLifetime { get; }

        /// <summary>
        /// When false the lifetime slides with activity.
        /// </summary>
        internal bool CookieAbsoluteExpiration { get; }

        internal string CheckSessionCookieName => CookieName + ".Session";

        internal string ExternalCookieName => CookieName + ".External";
    }
}
