/*
 * Authenticates the bearer token stored in Items and records the resulting identity for later
 * middleware. A cached result is used when one exists. Otherwise the "Bearer" scheme validates the
 * token, and a success is cached. A failure ends the request with the protocol's unauthorized
 * status and an invalid_token challenge, and the rest of the pipeline does not run.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    internal class ValidateTokenMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IAuthenticateResultCache? _cache;

        public ValidateTokenMiddleware(RequestDelegate next)
            : this(next, null)
        { }

        public ValidateTokenMiddleware(RequestDelegate next, IAuthenticateResultCache? cache)
        {
            _next = next;
            _cache = cache;
        }

        public async Task Invoke(HttpContext context)
        {
            var requestResponseContext = context;
            var token = context.Get<string>(Constants.OwinEnvironment.Token);
            // Only a null token skips validation; an empty string is still authenticated.
            if (token == null)
            {
                await _next(context);
                return;
            }

            AuthenticateResult? authenticateContext = null;
            if (_cache != null)
            {
                // A cache hit skips the authentication handler entirely.
                authenticateContext = _cache.Get(token!);
            }

            if (authenticateContext == null)
            {
                authenticateContext = await context.AuthenticateAsync("Bearer");
                // Any result other than success, including None, is rejected as unauthorized.
                if (authenticateContext == null || !authenticateContext.Succeeded)
                {
                    // The protocol type from Items selects both the status code and the challenge
                    // header name.
                    var protocolInfo = ProtocolInfo.Get(context.Get<ProtocolType>(Constants.OwinEnvironment.ProtocolType));
                    requestResponseContext.Response.StatusCode = protocolInfo.UnauthorizedStatusCode;
                    requestResponseContext.Response.Headers.Add(protocolInfo.WwwAuthenticateHeader, new[] { "Bearer error=\"invalid_token\"" });
                    return;
                }

                // Only successful results are cached; failures are retried on every
                // request.
                _cache?.Add(token!, authenticateContext);
            }

            // Both cached and fresh results reach this line only after success, and the identity
            // is stored under the BearerIdentity key for downstream use.
            context.Set(Constants.OwinEnvironment.BearerIdentity, authenticateContext.Ticket!.Principal.Identity);
            await _next(context);
        }
    }
}
