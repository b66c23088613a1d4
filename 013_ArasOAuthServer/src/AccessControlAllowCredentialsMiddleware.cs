/*
 * Middleware that, just before each response's headers are sent, adds an
 * Access-Control-Allow-Credentials value of "true" when an allow-origin header exists without one.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.Server
{
    internal class AccessControlAllowCredentialsMiddleware
    {
        private readonly RequestDelegate _next;

        public AccessControlAllowCredentialsMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public System.Threading.Tasks.Task Invoke(HttpContext context)
        {
            // The callback is registered before calling the next component, so it runs only after
            // downstream code has written its headers.
            context.Response.OnStarting(
                (object state) =>
                {
                    IHeaderDictionary headerDictionary = (IHeaderDictionary)state;
                    // An existing credentials header is left as is, and the check keeps Add from
                    // throwing on a duplicate key.
                    if (headerDictionary.ContainsKey(CorsConstants.AccessControlAllowOrigin) &&
                        !headerDictionary.ContainsKey(CorsConstants.AccessControlAllowCredentials))
                    {
                        headerDictionary.Add(CorsConstants.AccessControlAllowCredentials, new[] { "true" });
                    }
                    return System.Threading.Tasks.Task.CompletedTask;
                }, context.Response.Headers);

            return _next(context);
        }
    }
}
