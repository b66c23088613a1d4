/*
 * Buffers the response of SOAP requests whose SOAPAction header names one of three transaction
 * actions, so the reply goes out with a Content-Length header instead of chunked encoding.
 * InvokeAsync passes every other request straight through. For a matching request, FixChunking
 * swaps the response body for a memory stream and runs the rest of the pipeline into it. It then
 * records the buffered length and copies the buffer to the real body.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Aras.Vault.Server;

// Designed to fix chunk encoded http responses by identifying the content length and adding it as a header
internal sealed class FixChunkingMiddleware : IMiddleware
{
    private static readonly string[] SoapActionsToFixArray = new[] { "BeginTransaction", "CommitTransaction", "RollbackTransaction" };

    public Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (!IsRequiredToFixChunking(context))
        {
            return next(context);
        }

        return FixChunking(context, next);
    }

    private static bool IsRequiredToFixChunking(HttpContext context)
    {
        var soapAction = context.Request.Headers["SOAPAction"].FirstOrDefault();
        // The match is exact and case-sensitive, and only the first SOAPAction value is checked.
        return !string.IsNullOrEmpty(soapAction) && SoapActionsToFixArray.Contains(soapAction);
    }

    private static async Task FixChunking(HttpContext context, RequestDelegate next)
    {
        
        var originalBodyStream = context.Response.Body;
        try
        {
            using var responseBody = new MemoryStream();
            context.Response.Body = responseBody;
            var length = 0L;
            // The callback runs when the response starts, normally during the copy to the original
            // stream below, by which time length holds the buffered size; a Content-Length the
            // handler already set is kept.
            context.Response.OnStarting(
                state =>
                {
                    var httpContext = (HttpContext)state;
                    if (httpContext.Response.Headers.ContentLength is null) httpContext.Response.Headers.ContentLength = length;
                    return Task.CompletedTask;
                }, context);

            await next(context);

            length = context.Response.Body.Length;
            // Rewinding is required, otherwise CopyToAsync starts at the end of the buffer and
            // copies nothing.
            context.Response.Body.Seek(0, SeekOrigin.Begin);
            await responseBody.CopyToAsync(originalBodyStream);
        }
        finally
        {
            // Restores the original stream even when the handler throws, so outer middleware do
            // not write into the disposed buffer.
            context.Response.Body = originalBodyStream;
        }
    }
}
