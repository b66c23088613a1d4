/*
 * Tags the current tracing activity with the request's session id when a session can be read, then
 * always passes the request to the next middleware.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Aras.Telemetry.Logs
{
    internal class SessionIdLoggingMiddleware
    {
        private readonly RequestDelegate _next;

        public SessionIdLoggingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task InvokeAsync(HttpContext context)
        {
            if (TryGetSessionId(context, out var sessionId))
            {
                // Skipped when no activity is current.
                Activity.Current?.SetCustomProperty("SessionId", sessionId);
            }
            return _next(context);
        }

        private static bool TryGetSessionId(HttpContext context, out string sessionId)
        {
            try
            {
                // HttpContext.Session throws InvalidOperationException when session support isn't
                // configured; that becomes false instead of a failed request.
                sessionId = context.Session.Id;
            }
            catch (InvalidOperationException)
            {
                sessionId = null;
                return false;
            }
            return true;
        }
    }
}
