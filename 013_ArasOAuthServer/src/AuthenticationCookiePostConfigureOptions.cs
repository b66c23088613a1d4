using System;
using Aras.OAuth.Configuration;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Server
{
    /// <summary>
    /// Gives the two cookie schemes their configured cookie: the scheme name as cookie name, and
    /// for the sign-in cookie the configured lifetime and expiration.
    /// </summary>
    internal class AuthenticationCookiePostConfigureOptions : IPostConfigureOptions<CookieAuthenticationOptions>
    {
        private readonly AuthenticationCookie _authenticationCookie;

        public AuthenticationCookiePostConfigureOptions(ServerConfiguration serverConfiguration)
        {
            _authenticationCookie = serverConfiguration.AuthenticationCookie;
        }

        public void PostConfigure(string name, CookieAuthenticationOptions options)
        {
            if (name == _authenticationCookie.CookieName)
            {
                options.ExpireTimeSpan = TimeSpan.FromSeconds(_authenticationCookie.CookieLifetime);
                options.SlidingExpiration = !_authenticationCookie.CookieAbsoluteExpiration;
            }
            else if (name != _authenticationCookie.ExternalCookieName)
            {
                return;
            }

            options.Cookie.Name = name;
            options.Cookie.SameSite = SameSiteMode.Lax;
        }
    }
}
