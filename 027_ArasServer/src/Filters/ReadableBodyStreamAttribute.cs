using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Aras.Server.Filters;

/// <summary>
/// Allows the request body to be read multiple times.
/// </summary>
/// <remarks>
/// This allows methods that use deserialization and streams at the same time to work as they may start reading
/// from an empty or closed stream, otherwise.
/// </remarks>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
internal sealed class ReadableBodyStreamAttribute : Attribute, IResourceFilter
{
    public void OnResourceExecuted(ResourceExecutedContext context)
    {
        // Intentionally left blank.
        // IResourceFilter requires this method, but there is no need to do anything after resource execution.
    }

    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        // Buffering must be enabled before model binding reads the body, which is why this runs as
        // a resource filter.
        context?.HttpContext.Request.EnableBuffering();
    }
}
