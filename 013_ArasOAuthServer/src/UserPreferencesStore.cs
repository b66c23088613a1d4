/*
 * Keeps login preferences in cookies named after the configured authentication cookie plus
 * '.Preferences.' and the sanitized key. Values are HTTP-only, scoped to the app's path base and
 * kept for 30 days.
 */
using Microsoft.AspNetCore.Http;
using Aras.OAuth.Configuration;
using Aras.Veracode;

namespace Aras.OAuth.Server
{
    internal class UserPreferencesStore : IUserPreferencesStore
    {
        private readonly ServerConfiguration _serverConfiguration;
        private readonly HttpContext _context;

        public UserPreferencesStore(ServerConfiguration serverConfiguration, IHttpContextAccessor contextAccessor)
        {
            _serverConfiguration = serverConfiguration;
            // HttpContext is captured once, so each instance serves the request that was current
            // when it was constructed.
            _context = contextAccessor.HttpContext;
        }

        public bool TryGetValue(string name, out string value)
        {
            // On a miss this returns false and value is null.
            bool isFound = _context.Request.Cookies.TryGetValue(BuildCookieName(name), out value);
            return isFound;
        }

        public void SetValue(string name, string newValue)
        {
            var options = new CookieOptions
            {
                Path = _context.Request.PathBase.Value,
                HttpOnly = true,
                Expires = System.DateTimeOffset.Now.AddDays(30),
            };
            _context.Response.Cookies.Append(BuildCookieName(name), VeracodeHelper.SanitizeString(newValue), options);
        }

        private string BuildCookieName(string name)
        {
            return _serverConfiguration.AuthenticationCookie.CookieName + ".Preferences." + VeracodeHelper.SanitizeString(name);
        }
    }
}
