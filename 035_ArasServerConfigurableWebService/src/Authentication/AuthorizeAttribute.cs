using Aras.Mediator;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Server.ConfigurableWebServices.Authentication;

/// <summary>
/// Lets a web service request through only when the Authorize message answers true (a token or
/// an API key the server accepts); otherwise the answer is 401.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class AuthorizeAttribute : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var actionProcessor = context.HttpContext.RequestServices.GetRequiredService<IActionProcessor>();
        if (!actionProcessor.Process(new Authorize(context.HttpContext)))
        {
            context.Result = new UnauthorizedResult();
        }
    }
}
