using Aras.OAuth.TokenValidation;
using Aras.OAuth.TokenValidation.ScopeValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Aras.Server.ConfigurableWebServices.Scope;

/// <summary>
/// A web service request with an access token needs the Innovator scope, checked after the
/// request is authorized; a request authorized by an API key carries no token scopes.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class ValidateOAuthScopeAttribute : Attribute, IAuthorizationFilter
{
    internal const string RequiredScope = "Innovator";

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var tokenValidationInfo = TokenValidationInfoHelper.Get(context.HttpContext);
        if (tokenValidationInfo != null && !tokenValidationInfo.Scopes.Contains(RequiredScope))
        {
            context.Result = new StatusCodeResult(403);
        }
    }
}

/// <summary>
/// Endpoint metadata that takes the place of the token validation's configured scope rules, so
/// that the endpoint's own filters check the scope (ValidateOAuthScope).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class DisableDefaultOAuthScopesValidation : Attribute, IScopeValidator
{
    public Task<bool> ValidateScope(ScopeValidationContext scopeValidationContext) => Task.FromResult(true);
}
