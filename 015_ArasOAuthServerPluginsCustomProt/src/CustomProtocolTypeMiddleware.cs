/*
 * Translates between custom and standard authentication headers around the rest of the request
 * pipeline. Before the next middleware runs, Bearer values in the custom authorization header move
 * to the standard one. As the response starts, Bearer challenges move back from the standard
 * challenge header to the custom one, and the standard unauthorized status becomes the custom one.
 */
using Aras.OAuth.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Aras.OAuth.Server.Plugins.CustomProtocol;

internal class CustomProtocolTypeMiddleware
{
    private readonly RequestDelegate _next;

    public CustomProtocolTypeMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task Invoke(HttpContext context)
    {
        RenameBearerAuthenticationHeaders(
            context.Request.Headers,
            ProtocolInfo.Custom.AuthorizationHeader,
            ProtocolInfo.Standard.AuthorizationHeader
        );

        var response = context.Response;
        // The callback is registered before _next runs, so it sees the challenge headers and
        // status that downstream code sets.
        response.OnStarting(() =>
        {
            // The status changes only if Bearer challenges were actually moved and the response
            // carried the standard unauthorized code.
            if (
                RenameBearerAuthenticationHeaders(
                    response.Headers,
                    ProtocolInfo.Standard.WwwAuthenticateHeader,
                    ProtocolInfo.Custom.WwwAuthenticateHeader
                )
                && response.StatusCode == ProtocolInfo.Standard.UnauthorizedStatusCode
            )
            {
                response.StatusCode = ProtocolInfo.Custom.UnauthorizedStatusCode;
            }
            return Task.CompletedTask;
        });

        await _next.Invoke(context);
    }

    private static bool RenameBearerAuthenticationHeaders(
        IHeaderDictionary headers,
        string fromHeader,
        string toHeader
    )
    {
        if (!headers.ContainsKey(fromHeader))
            return false;

        var headerValues = headers[fromHeader];

        var bearerValues = new List<string>();
        var otherValues = new List<string>();

        foreach (var value in headerValues)
        {
            // This is a case-insensitive prefix check, so "bearer abc" counts as a Bearer value.
            if (value.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase))
                bearerValues.Add(value);
            else
                otherValues.Add(value);
        }

        if (!bearerValues.Any())
            return false;

        // Removing and then re-appending keeps the non-Bearer values under the original name. For
        // example, [Basic x, Bearer y] leaves Basic x in place and moves Bearer y.
        headers.Append(toHeader, bearerValues.ToArray());
        headers.Remove(fromHeader);
        headers.Append(fromHeader, otherValues.ToArray());

        return true;
    }
}
