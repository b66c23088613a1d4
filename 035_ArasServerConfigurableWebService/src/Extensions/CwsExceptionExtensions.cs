/*
 * Converts exceptions raised while serving a request into JSON OData responses carrying a matching
 * HTTP status code. ProcessRequestWithCatchingExceptions runs the request delegate and, if it
 * throws, traces the message on the current activity, logs it and returns the response built by
 * GetODataResponse. The 405 case goes through a helper that also fills the Allow header from the
 * exception's list of permitted methods.
 */
using System;
using System.Threading.Tasks;
using Aras.Server.ConfigurableWebServices.Diagnostics;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.Extensions.Logging;
using Microsoft.OData;
using Microsoft.IdentityModel.Tokens;

namespace Aras.Server.ConfigurableWebServices.Extensions;

internal static class CwsExceptionExtensions
{
    internal static IODataResponse GetODataResponse(this Exception exception)
    {
        // The first matching arm wins. Several arms swap the caught exception for a new one with a
        // fixed message, so the client sees generic text. The 401 arm keeps the original message.
        // Any unlisted exception type becomes a 500 with "Internal Server Error.".
        IODataResponse result = exception switch
        {
            SchemaDefinitionNotFoundException => new JSONResponse(exception, 404, false),
            BadRequestException or ODataException => new JSONResponse(exception, 400, false),
            PropertiesAreNotUniqueException => new JSONResponse(exception, 409, false),
            NotImplementedException => new JSONResponse(exception, 501, false),
            MethodIsNotAllowedException methodIsNotAllowedException => GetResponseForMethodIsNotAllowedException(methodIsNotAllowedException),
            ItemNotFoundException => new JSONResponse(new ItemNotFoundException("The request resource is not found."), 404, false),
            ForbiddenException => new JSONResponse(new ForbiddenException("You have insufficient permissions to perform requested operation."), 403, false),
            BatchRequestParsingException => new JSONResponse(new BadRequestException("Invalid request body."), 400, false),
            UnauthorizedAccessException or SecurityTokenExpiredException or SecurityTokenNotYetValidException => new JSONResponse(new UnauthorizedAccessException(exception.Message), 401, false),
            _ => new JSONResponse(new InvalidOperationException("Internal Server Error."), 500, false),
        };

        return result;
    }

    internal static async Task<IODataResponse> ProcessRequestWithCatchingExceptions(Func<Task<IODataResponse>> action, ILogger logger)
    {
        try
        {
            // Awaiting inside the try means faults from the returned task are caught as well, not
            // only synchronous throws.
            return await action();
        }
        catch (Exception ex)
        {
            CwsTraceUtils.TraceError(System.Diagnostics.Activity.Current, ex.Message);
            logger.GeneralUnhandledException(ex);
            return GetODataResponse(ex);
        }
    }

    private static IODataResponse GetResponseForMethodIsNotAllowedException(MethodIsNotAllowedException methodIsNotAllowedException)
    {
        // A null AllowedMethods leaves the Allow header as an empty string. ["GET", "POST"] gives
        // "GET, POST".
        var allowedMethods = string.Empty;
        if (methodIsNotAllowedException.AllowedMethods != null)
        {
            allowedMethods = string.Join(", ", methodIsNotAllowedException.AllowedMethods);
        }
        IODataResponse response = new JSONResponse(methodIsNotAllowedException, 405, false);
        response.Headers["Allow"] = allowedMethods;
        return response;
    }
}
