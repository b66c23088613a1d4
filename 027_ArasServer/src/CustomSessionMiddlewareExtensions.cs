/*
 * Runs a caller-supplied pipeline branch, meant for session middleware, only for requests whose
 * matched endpoint has no SessionlessAttribute in its metadata.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Aras.Server
{
    internal static class CustomSessionMiddlewareExtensions
    {
        public static IApplicationBuilder UseSessionOptionally(this IApplicationBuilder app, Action<IApplicationBuilder> action)
        {
            app.UseWhen(AllowUseSession, action);
            return app;
        }

        internal static bool AllowUseSession(HttpContext httpContext)
        {
            var endpoint = httpContext.GetEndpoint();

            // No endpoint means routing found none or has not run yet, so this must be registered
            // after UseRouting or every request skips the branch.
            if (endpoint == null)
            {
                return false;
            }

            var skipSession = endpoint.Metadata
                                      .OfType<SessionlessAttribute>()
                                      .Any();

            var useSession = !skipSession;

            return useSession;
        }
    }
}
