/*
 * An exception filter that logs an unhandled action exception and answers with status 500 carrying
 * the flattened exception messages. It skips exceptions that are already handled and snapshot
 * isolation level problems.
 */
namespace Aras.Server.Filters;

using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

internal sealed class WebMethodCompatibleExceptionFilterAttribute : ExceptionFilterAttribute
{
    public override void OnException(ExceptionContext context)
    {
        if (context.ExceptionHandled || context.Exception.IsSnapshotIsolationLevelProblem())
        {
            // Snapshot isolation problems are not handled here, so they keep propagating to
            // whatever handles them further up.
            return;
        }

        var logger = context.HttpContext.RequestServices.GetService<ILogger<WebMethodCompatibleExceptionFilterAttribute>>();
        logger.LogError(context.Exception, context.Exception.Message);

        // The message is built from the exception by ExceptionHelper.FlattenMessages, and the same
        // text is used in both response formats below.
        string errorMessage = ExceptionHelper.FlattenMessages(context.Exception);

        // The response format follows the request's content type. A JSON request gets a JSON
        // object with a message property, and anything else, including a missing content type,
        // gets plain text. Both use status 500.
        if (context.HttpContext.Request.ContentType?.Contains("application/json", StringComparison.OrdinalIgnoreCase) == true)
        {
            context.Result = new JsonResult(new { message = errorMessage }) { StatusCode = 500 };
        }
        else
        {
            context.Result = new ContentResult { Content = errorMessage, ContentType = "text/plain", StatusCode = 500 };
        }

        context.ExceptionHandled = true;
    }
}
