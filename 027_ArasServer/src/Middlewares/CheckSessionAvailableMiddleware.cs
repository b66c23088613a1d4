/*
 * Loads the ASP.NET Core session before the rest of the pipeline runs, retrying failed loads. If
 * the session store stays unreachable, the request ends with 503. A context with no session passes
 * straight through to the next middleware.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Polly;

namespace Aras.Server.Middlewares
{
    class CheckSessionAvailableMiddleware
    {
        /// <summary>
        /// This counts retries after the first failure, so LoadAsync can run up to four times in
        /// total.
        /// </summary>
        private const int MaxAttempts = 3;

        private readonly RequestDelegate _next;
        private readonly ILogger _logger;

        public CheckSessionAvailableMiddleware(RequestDelegate next, ILogger<CheckSessionAvailableMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        public async Task Invoke(HttpContext context)
        {
            var session = context.Session;
            if (session != null)
            {
                // Waits are 2^attempt seconds, that is 2, 4 and 8, so a request can be held about
                // 14 seconds before the 503. Handle<Exception> retries every exception type.
                var exponentialRetryPolicy = Policy
                    .Handle<Exception>()
                    .WaitAndRetryAsync(MaxAttempts, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                try
                {
                    await exponentialRetryPolicy.ExecuteAsync(async () =>
                    {
                        await session.LoadAsync();
                    });
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, "Could not load session.");
                    context.Response.StatusCode = 503;
                    await context.Response.WriteAsync("Service is unavailable.");
                    // Returning without calling _next ends the pipeline here, so later middleware
                    // and the action never run.
                    return;
                }
            }

            await _next(context);
        }
    }
}
