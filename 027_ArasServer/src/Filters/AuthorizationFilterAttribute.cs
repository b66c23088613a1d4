/*
 * An authorization filter that rejects a request with 401 and a Bearer WWW-Authenticate challenge
 * when it has neither validated token information nor an AUTHUSERTOKEN header. It checks its
 * context for null and otherwise leaves the request to continue.
 */
namespace Aras.Server.Filters;

using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class AuthorizationFilterAttribute : Attribute, IAuthorizationFilter
{
    private const string AuthUserTokenHeaderName = "AUTHUSERTOKEN";

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // Only the header's presence counts here; its value is thrown away and not checked.
        var userTokenHeaderExists = context.HttpContext.Request.Headers
            .TryGetValue(AuthUserTokenHeaderName, out _);

        var tokenValidationInfo = TokenValidationInfoHelper.Get(context.HttpContext);
        // The request is rejected only when both are missing, so either one alone lets it through.
        // Setting Result ends the pipeline before the action runs.
        if (tokenValidationInfo == null && userTokenHeaderExists == false)
        {
            context.HttpContext.Response.Headers.Add(
                ProtocolInfo.Standard.WwwAuthenticateHeader, new StringValues("Bearer"));
            context.Result = new UnauthorizedResult();
        }
    }
}
