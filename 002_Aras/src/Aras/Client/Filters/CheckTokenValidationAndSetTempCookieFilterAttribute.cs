/*
 * Before a marked action runs, this filter turns away requests that carry no token validation info
 * with a 401 and a Bearer challenge. For the rest it issues a short-lived random key: a SHA-256
 * hash of a server, database and user string joined with 32 random bytes. The key is stored in the
 * distributed cache under the database plus the key itself, and is sent back as the TsMethodsKey
 * cookie.
 */
using Aras.Cryptography;
using Aras.IOM.ServerExtensions;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Globalization;
using System.Text;

namespace Aras.Client.Filters
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class CheckTokenValidationAndSetTempCookieFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Used for both the cache expiry and the cookie MaxAge, so the cached entry and the cookie
        /// lapse together.
        /// </summary>
        private const int CookieKeyMaxAgeInMinutes = 5;

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            TokenValidationInfo tokenValidationInfo = TokenValidationInfoHelper.Get(context.HttpContext);
            IDistributedCache distributedCache = context.HttpContext.RequestServices.GetRequiredService<IDistributedCache>();
            IOptions<ServerConnectionConfiguration> serverConnectionConfiguration = context.HttpContext.RequestServices.GetRequiredService<IOptions<ServerConnectionConfiguration>>();

            // Setting context.Result short-circuits the action, and returning here skips the cache
            // write, so no key is issued.
            if (tokenValidationInfo == null)
            {
                context.HttpContext.Response.Headers.Add(ProtocolInfo.Standard.WwwAuthenticateHeader, new Microsoft.Extensions.Primitives.StringValues("Bearer"));
                context.Result = new UnauthorizedResult();
                return;
            }

            // The 32 random bytes give 64 hex characters, which makes each hash unique per request
            // even for the same user. Database and user are joined with no separator before being
            // passed as one argument.
            string value = ComputeSha256(
                GetCacheKey(serverConnectionConfiguration.Value.InnovatorServerUrl, $"{tokenValidationInfo.Database}{tokenValidationInfo.User}", "cookie_key")
                + ";" + Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
            // Prefixing with the database means a lookup needs both the database and the exact
            // cookie value.
            string key = GetCookieCacheKey(tokenValidationInfo.Database, value);
            distributedCache.SetString(key, value, new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(CookieKeyMaxAgeInMinutes)
            });

            context.HttpContext.Response.Cookies.Append("TsMethodsKey", value, new CookieOptions()
            {
                MaxAge = TimeSpan.FromMinutes(CookieKeyMaxAgeInMinutes),
            });
        }

        private static string ComputeSha256(string data)
        {
            IHashAlgorithmProvider hashAlgorithmProvider = new HashAlgorithmProvider();
            IHashAlgorithm hashProvider = hashAlgorithmProvider.CreateSha256HashAlgorithm();
            return hashProvider.ComputeHashString(Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Joins the parts with semicolons under the invariant culture; for example, ("u", "d",
        /// "k") gives "u;d;k".
        /// </summary>
        internal static string GetCacheKey(string innovatorServerUrl, string database, string keyType)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", innovatorServerUrl, database, keyType);
        }

        internal static string GetCookieCacheKey(string database, string cookieValue)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", database, cookieValue);
        }
    }
}
