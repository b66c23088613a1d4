/*
 * An exception filter that turns an unhandled action exception into a SOAP fault response with
 * content type text/xml. It skips exceptions that are already handled and snapshot isolation level
 * problems. InnovatorServerException is logged as information and any other exception as an error.
 * When NoStore is set, it also marks the response private and no-store. Finally it marks the
 * exception handled.
 */
namespace Aras.Server.Filters;

using Aras.Server.Core;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System;

internal sealed class InnovatorXmlExceptionHandlingFilterAttribute : ExceptionFilterAttribute
{
    /// <summary>
    /// Passed to the transform service together with the exception, to describe the failed action
    /// in the fault.
    /// </summary>
    public string ActionDescription { get; set; }

    public bool NoStore { get; set; }

    public override void OnException(ExceptionContext context)
    {
        // These exceptions are left untouched, so another handler can act on them.
        if (context.ExceptionHandled || context.Exception.IsSnapshotIsolationLevelProblem())
        {
            return;
        }

        LogError(context);

        var exceptionTransformService = context.HttpContext.RequestServices.GetService<IExceptionTransformService>();
        context.Result = new ObjectResult(exceptionTransformService
            .TransformExceptionToSoapFaultResponse(context.Exception, this.ActionDescription))
        {
            ContentTypes = new MediaTypeCollection { "text/xml" }
        };

        // Keeps the fault response out of caches when the action is marked NoStore.
        if (NoStore)
        {
            var cacheHeaders = context.HttpContext.Response.GetTypedHeaders();

            cacheHeaders.CacheControl = new CacheControlHeaderValue
            {
                Private = true,
                NoStore = true
            };
        }

        // Without this, MVC would rethrow the exception even though a result has been set.
        context.ExceptionHandled = true;
    }

    private static void LogError(ExceptionContext context)
    {
        var logger = context.HttpContext.RequestServices.GetService<ILogger<InnovatorXmlExceptionHandlingFilterAttribute>>();
        // Server exceptions are logged at information level. Any other exception type is logged as
        // an error.
        if (context.Exception is InnovatorServerException)
        {
            logger.LogInformation(context.Exception, context.Exception.Message);
        }
        else
        {
            logger.LogError(context.Exception, context.Exception.Message);
        }
    }
}
