/*
 * Buffers the response of SoapCore endpoints and of endpoints carrying
 * DatabaseResourceFilterAttribute in a pooled memory stream, and enables request buffering, so
 * both bodies can be rewound while the rest of the pipeline runs. After the pipeline finishes or
 * throws, it fills in Content-Length from the buffer, copies the buffer to the real response
 * stream and puts that stream back.
 */
using System.Threading.Tasks;
using Aras.Server.Filters;
using Microsoft.AspNetCore.Http;
using Microsoft.IO;

namespace Aras.Server.Middlewares;

internal class RewindableRequestResponseMiddleware
{
    private readonly RequestDelegate _next;
    /// <summary>
    /// Pool block size; 80 KiB stays below the 85,000-byte large object heap threshold.
    /// </summary>
    private const int BlockSize = 80 * 1024; // 80 KiB

    public RewindableRequestResponseMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task Invoke(HttpContext context)
    {
        if (!ShouldSubstitute(context))
        {
            return _next.Invoke(context);
        }

        return RunSubstituted(context);
    }

    private static bool ShouldSubstitute(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        var endpointMetadata = endpoint?.Metadata;
        // Requests with no matched endpoint pass through unbuffered.
        if (endpointMetadata == null)
        {
            return false;
        }

        if (endpoint.DisplayName == "SoapCore")
        {
            return true;
        }

        return endpointMetadata.GetMetadata<DatabaseResourceFilterAttribute>() != null;
    }

    private async Task RunSubstituted(HttpContext context)
    {
        // Lets the request body be seeked back to the start and read again.
        context.Request.EnableBuffering();
        var originalResponseStream = context.Response.Body;
        var substitutedResponseBody = StreamManager.GetStream();
        try
        {
            context.Response.Body = substitutedResponseBody;
            try
            {
                await _next.Invoke(context);
            }
            finally
            {
                // Length counts every byte written to the buffer, so a 2,048-byte body yields
                // Content-Length 2048 unless a handler already set one.
                AddContentLengthHeaderIfMissing(context);

                context.Response.Body.Seek(0, System.IO.SeekOrigin.Begin);
                // The copy happens in finally, so output written before an exception still reaches
                // the client.
                await context.Response.Body.CopyToAsync(originalResponseStream);
                context.Response.Body = originalResponseStream;
            }
        }
        finally
        {
            substitutedResponseBody?.Dispose();
        }
    }

    private static void AddContentLengthHeaderIfMissing(HttpContext context)
    {
        if (!context.Response.Headers.ContentLength.HasValue)
        {
            context.Response.Headers.ContentLength = context.Response.Body.Length;
        }
    }

    /// <summary>
    /// Shared across all requests; large buffers grow in 1 MiB steps, and buffers up to 128 MiB are
    /// kept for reuse.
    /// </summary>
    private static readonly RecyclableMemoryStreamManager StreamManager = new(
        new RecyclableMemoryStreamManager.Options
        {
            BlockSize = BlockSize,
            LargeBufferMultiple = 1024 * 1024,
            MaximumBufferSize = 1024 * 1024 * 128
        });
}
