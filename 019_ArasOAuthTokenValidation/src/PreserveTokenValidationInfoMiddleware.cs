/*
 * Builds a TokenValidationInfo from the claims identity stored under the bearer-identity key, plus
 * the token and protocol type stored by earlier middleware, and saves it on the context for later
 * handlers. Requests without that identity pass through unchanged, so this must run after the
 * identity is set.
 */
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    internal class PreserveTokenValidationInfoMiddleware
    {
        private readonly RequestDelegate _next;

        public PreserveTokenValidationInfoMiddleware(RequestDelegate next)
        {
            this._next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var bearerIdentity = context.Get<ClaimsIdentity>("aras:oauth:BearerIdentity");
            if (bearerIdentity == null)
            {
                await _next(context);
                return;
            }

            var token = context.Get<string>("aras:oauth:Token");
            // A missing username, database or idp claim becomes null and is passed on as null.
            var username = bearerIdentity.FindFirst("username")?.Value;
            var database = bearerIdentity.FindFirst("database")?.Value;
            // Each scope claim yields one entry, and no scope claims give an empty sequence.
            var scopes = bearerIdentity.FindAll("scope").Select(scopeClaim => scopeClaim.Value);
            var protocolType = context.Get<ProtocolType>("aras:oauth:ProtocolType");
            var externalIssuerUrl = bearerIdentity.FindFirst("idp")?.Value;

            var tokenValidationInfo = new TokenValidationInfo(username, database, token, scopes, protocolType, externalIssuerUrl);
            context.Set("aras:oauth:TokenValidationInfo", tokenValidationInfo);

            await _next(context);
        }
    }
}
