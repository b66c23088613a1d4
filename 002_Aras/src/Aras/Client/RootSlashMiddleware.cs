using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System.Threading.Tasks;

// Microsoft.AspNetCore.Rewrite.RedirectRule works only with raw url for now (https://github.com/dotnet/aspnetcore/issues/4061)

namespace Aras.Client
{
    /*
     * Vue specifics. For now we don't want to rewrite all the functions.js functions for vue: has been discussed in vue channel and with tests.
     * The issule is in vue-router's git repo: https://github.com/vuejs/vue-router/blob/15266f0529675b4328ab09325dc8a18559544f64/src/create-route-map.js#L64-L75
     */
    internal class RootSlashMiddleware
    {
        private readonly RequestDelegate _next;

        public RootSlashMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            // An empty path occurs when the URL ends at the path base, for example "/app" with
            // base "/app".
            if (string.IsNullOrEmpty(httpContext.Request.Path))
            {
                httpContext.Request.Path = "/";
                // The rebuilt URL ends in "/", giving "/app/". The redirect is permanent (301),
                // and the rest of the pipeline is skipped.
                httpContext.Response.Redirect(httpContext.Request.GetEncodedUrl(), true);

                return;
            }

            await _next(httpContext);
        }
    }
}
