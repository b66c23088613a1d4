/*
 * An authorization filter that ends the request with 403 when the HttpContext has no token
 * validation information. It throws when the context is null.
 */
namespace Aras.Server.Filters;

using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class TokenValidationInfoCheckFilterAttribute : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        var tokenValidationInfo = TokenValidationInfoHelper.Get(context.HttpContext);

        // Returns 403 with no authentication challenge, unlike AuthorizationFilterAttribute, which
        // returns 401 with a Bearer challenge.
        if (tokenValidationInfo == null)
        {
            context.Result = new StatusCodeResult(403);
        }
    }
}
