/*
 * An action filter that, before each action runs, gets the request's action processor and sends it
 * an Authenticate action for the current HttpContext. The action carries two ways of reading
 * authentication information: from a bearer token and from a user token.
 */
namespace Aras.Server.Filters;

using Aras.Mediator;
using Aras.Server.Core.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

internal sealed class AuthenticationFilterAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var httpContext = context.HttpContext;

        var actionProcessor = httpContext.RequestServices.GetRequiredService<IActionProcessor>();

        // Bearer-token info comes first in the list and user-token info second. Each factory
        // builds its request from the HttpContext of the action it receives.
        List<GetAuthenticateInfo.Action> getAuthenticateInfoActions = new(2)
        {
            action => new GetBearerTokenAuthenticateInfo(action.HttpContext, null),
            action => new GetUserTokenAuthenticateInfo(action.HttpContext, null)
        };

        actionProcessor.Process(new Authenticate(httpContext, getAuthenticateInfoActions));
    }
}
