/*
 * Extracts a bearer token by checking the standard authorization header, then the custom one, then
 * the access_token query parameter. The first match wins and records its protocol type on the
 * context. The next middleware runs whether or not a token was found.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using System.Threading.Tasks;

using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    internal class ReadTokenMiddleware
    {
        private readonly RequestDelegate _next;

        public ReadTokenMiddleware(RequestDelegate next)
        {
            this._next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var token = await ReadTokenAsync(context);

            // Null or empty results are not stored, so later code sees no token key rather than an
            // empty value.
            if (!string.IsNullOrEmpty(token))
            {
                context.Set("aras:oauth:Token", token);
            }

            await _next(context);
        }

        private static async Task<string?> ReadTokenAsync(HttpContext context)
        {
            var token = null as string;

            // A failed parse falls through to the next source instead of ending the request.
            if (BearerToken.TryParse(context.Request.Headers.Get(ProtocolInfo.Standard.AuthorizationHeader), out token))
            {
                context.Set("aras:oauth:ProtocolType", ProtocolType.Standard);
                return await Task.FromResult(token);
            }

            if (BearerToken.TryParse(context.Request.Headers.Get(ProtocolInfo.Custom.AuthorizationHeader), out token))
            {
                context.Set("aras:oauth:ProtocolType", ProtocolType.Custom);
                return await Task.FromResult(token);
            }

            // HTTP Get: [url]?access_token=<token>
            token = context.Request.Query["access_token"];
            // A query-string token is treated as the custom protocol, the same as the custom
            // header.
            if (!string.IsNullOrEmpty(token))
            {
                context.Set("aras:oauth:ProtocolType", ProtocolType.Custom);
                return await Task.FromResult(token);
            }

            // Reaching here means no source gave a non-empty token, so this is null or empty.
            return token;
        }
    }
}
