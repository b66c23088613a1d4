/*
 * Middleware that marks each response Cache-Control private, then passes the request to the next
 * pipeline component.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System.Threading.Tasks;

namespace Aras.Vault.Server
{
    internal class HttpCachingMiddleware
    {
        private readonly RequestDelegate _next;
        public HttpCachingMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        public Task InvokeAsync(HttpContext context)
        {
            // Set before calling next, while headers can still change; private keeps shared caches
            // from storing the response.
            context.Response.GetTypedHeaders().CacheControl = new CacheControlHeaderValue()
            {
                Private = true
            };

            return _next(context);
        }
    }
}
