/*
 * Runs a request once in a fresh DI scope and, when the pipeline throws an exception that
 * IsSnapshotIsolationLevelProblem accepts or stores a "RestartTransactionFromWebService" item,
 * undoes that attempt and runs the pipeline again with ReadCommitted requested through a request
 * header. Undoing the attempt rolls back server caches, restores HttpContext.Items to its pre-run
 * copy, clears the response and rewinds the request body. For this to work, the response body must
 * be seekable and the request body rewindable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Aras.Server.Core;
using Aras.Server.Core.Exceptions.SnapshotExceptions;
using Aras.Server.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace Aras.Server.Middlewares;

internal class ForceReadCommittedOnErrorMiddleware
{
    /// <summary>
    /// Value of the response header that marks a request whose processing ran a second time.
    /// </summary>
    internal const string RequestRestartedMessage =
        "ForceReadCommittedOnErrorMiddleware-Switch-To-ReadCommitted";

    private readonly RequestDelegate _next;
    private readonly ILogger<ForceReadCommittedOnErrorMiddleware> _logger;

    public ForceReadCommittedOnErrorMiddleware(
        RequestDelegate next,
        ILogger<ForceReadCommittedOnErrorMiddleware> logger)
    {
        _next = next;
        _logger = logger;
    }

    public async Task Invoke(HttpContext context)
    {
        // The retry path is taken only when the response body is seekable, such as a buffered
        // stream; otherwise the request runs once with no retry.
        if (context.Response.Body.CanSeek)
        {
            var result = await TryRunOperation(context);
            if (!result.success)
            {
                await RestartOperation(context, result.reason);
            }

            return;
        }

        await _next.Invoke(context);
    }

    private async Task<(bool success, string reason)> TryRunOperation(HttpContext context)
    {
        // Shallow copy of Items taken before the first attempt, so keys added or changed by that
        // attempt can be discarded on rollback.
        var initialItemsState = new Dictionary<object, object>(context.Items);
        var originalProvider = context.RequestServices;

        // The first attempt gets its own scope, so the scoped services it resolved are disposed
        // when this method returns, and the retry resolves them again from the original provider.
        using var serviceScope = context.RequestServices.CreateScope();
        context.RequestServices = serviceScope.ServiceProvider;
        try
        {
            await _next.Invoke(context);
            // Downstream code can ask for a restart without throwing by storing a reason under
            // this key; a non-string value yields a null reason.
            if (context.Items.TryGetValue("RestartTransactionFromWebService", out var restartReason))
            {
                RollbackRequest(context, initialItemsState);
                return (false, restartReason as string);
            }

            return (true, null);
        }
        catch (Exception e) when (e.IsSnapshotIsolationLevelProblem())
        {
            RollbackRequest(context, initialItemsState);
            return (false, e.FlattenMessages());
        }
        finally
        {
            // This runs after RollbackRequest, so the cache rolled back there was resolved from
            // the attempt's scope.
            context.RequestServices = originalProvider;
        }
    }

    private static void RollbackRequest(
        HttpContext context,
        Dictionary<object, object> initialItemsState)
    {
        var cacheService = context.RequestServices.GetRequiredService<ICache>();
        cacheService.RollBackAllServerCaches();

        context.Items.Clear();
        foreach (var itemPair in initialItemsState)
        {
            context.Items.Add(itemPair);
        }

        context.Response.Clear();
        context.Response.Headers.Clear();
        // Rewinds the request so the second run can read the body again; this requires a seekable
        // request stream.
        context.Request.Body.Seek(0, System.IO.SeekOrigin.Begin);
    }

    private async Task RestartOperation(HttpContext context, string reason)
    {
        _logger.LogDebug(
            "RepeatRequestInReadCommittedIsolationLevel. Cause: {Reason}",
            reason);
        // The retry is not wrapped in TryRunOperation, so a failure there propagates and no third
        // attempt is made.
        context.Request.Headers["Aras-Set-Isolation-Level"] = IsolationLevel.ReadCommitted.ToString();
        // Set after RollbackRequest cleared the headers, so it stays on the final response.
        context.Response.Headers["Aras-Request-Processing-Was-Internally-Restarted"] =
            RequestRestartedMessage;
        await _next.Invoke(context);
    }
}
