/*
 * Just before a view result runs, this filter adds content-type, framing, content-security and
 * referrer headers with TryAdd, so any header already set keeps its value.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Aras.OAuth.Server.ActionResults
{
    /// <summary>
    /// Adds the security headers named in <see cref="SecurityHeaderNames"/> to every page an action
    /// returns, keeping any value already set.
    /// </summary>
    internal class SecurityHeadersAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Both CSP header names share this one policy, which allows content only from the own
        /// origin, no plugins and no framing.
        /// </summary>
        private const string Policy = "default-src 'self'; object-src 'none'; frame-ancestors 'none'; base-uri 'self'";

        public override void OnResultExecuting(ResultExecutingContext context)
        {
            // Redirects, JSON and other non-view results get none of these headers.
            if (context.Result is ViewResult)
            {
                var headers = context.HttpContext.Response.Headers;
                headers.TryAdd(SecurityHeaderNames.XContentTypeOptions, "nosniff");
                headers.TryAdd(SecurityHeaderNames.XFrameOptions, "DENY");
                headers.TryAdd(SecurityHeaderNames.ContentSecurityPolicy, Policy);
                headers.TryAdd(SecurityHeaderNames.XContentSecurityPolicy, Policy);
                headers.TryAdd(SecurityHeaderNames.RefererPolicy, "no-referrer");
            }
        }
    }
}
