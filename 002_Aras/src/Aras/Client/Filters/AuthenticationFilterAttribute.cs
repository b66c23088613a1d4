/*
 * Action filter that lets a request through when token validation info exists for the HTTP
 * context, or when the TsMethodsKey cookie equals the value cached under a key built from the
 * database and that cookie. Otherwise it stops the action with 401 and a Bearer WWW-Authenticate
 * challenge. The database query parameter is required in both cases.
 */
using System;
using System.Security;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Client.Filters
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class AuthenticationFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            string database = context.HttpContext.Request.Query["database"].ToString();
            // Escaping runs before the emptiness check. A missing query value becomes an empty
            // string through StringValues.ToString, so it fails with ArgumentException before any
            // cache lookup.
            database = SecurityElement.Escape(database);
            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentException("database");
            }

            TokenValidationInfo validationInfo = TokenValidationInfoHelper.Get(context.HttpContext);
            var cache = context.HttpContext.RequestServices.GetRequiredService<IDistributedCache>();
            var cacheCookie = context.HttpContext.Request.Cookies["TsMethodsKey"];
            string cacheKey = CheckTokenValidationAndSetTempCookieFilterAttribute.GetCookieCacheKey(database, cacheCookie);
            if (validationInfo == null)
            {
                if (string.IsNullOrEmpty(cacheCookie) || cache.GetString(cacheKey) != cacheCookie)
                {
                    context.HttpContext.Response.Headers.Add(ProtocolInfo.Standard.WwwAuthenticateHeader, "Bearer");
                    // Setting context.Result keeps the action from running. Leaving it null lets
                    // the request continue.
                    context.Result = new UnauthorizedResult();
                }
            }
        }
    }
}
