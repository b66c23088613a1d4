/*
 * Middleware that fails any request carrying a bearer token by throwing the configured exception
 * wrapped in an AggregateException. Requests with no token pass on unchanged.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation
{
    internal class ThrowExceptionOnBearerAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly Exception _exception;

        public ThrowExceptionOnBearerAuthenticationMiddleware(RequestDelegate next, Exception exception)
        {
            _next = next;
            _exception = exception;
        }

        public async Task Invoke(HttpContext context)
        {
            var token = context.Get<string>(Constants.OwinEnvironment.Token);
            // A null or empty Token item counts as no token.
            if (string.IsNullOrEmpty(token))
            {
                await _next(context);
            }
            else
            {
                throw new AggregateException(this._exception);
            }
        }
    }
}
