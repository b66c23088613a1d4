/*
 * An exception filter that converts an unhandled action exception into a user-facing exception
 * through the transform service. It rethrows it wrapped in a new Exception, so the transformed
 * exception is found as the inner exception.
 */
namespace Aras.Server.Filters;

using System;
using Aras.Server.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

internal sealed class NormalizeAndRethrowExceptionAttribute : ExceptionFilterAttribute
{
    public override void OnException(ExceptionContext context)
    {
        if (context.ExceptionHandled)
        {
            return;
        }

        var exceptionTransformService = context.HttpContext.RequestServices.GetService<IExceptionTransformService>();

        var transformException = exceptionTransformService.TransformToResponseExceptionForUser(context.Exception);
        // The new exception replaces the original one in the pipeline, and the transformed
        // exception is kept as InnerException.
        throw new Exception("Rethrow exception, look at inner exception", transformException);
    }
}
