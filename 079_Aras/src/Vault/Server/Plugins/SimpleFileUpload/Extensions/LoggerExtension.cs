/*
 * Declares the simple file upload plugin's log events as extension methods on ILogger, with bodies
 * generated by the LoggerMessage source generator, so callers log with typed arguments. Each event
 * carries a fixed id, numbered 29101 to 29105, a level and a message template.
 */
using Microsoft.Extensions.Logging;
using QueryString = Microsoft.AspNetCore.Http.QueryString;

namespace Aras.Vault.Server.Plugins.SimpleFileUpload.Extensions;

internal static partial class LoggerExtension
{
    /// <summary>
    /// Both template placeholders are filled from the two string arguments, matched by name.
    /// </summary>
    [LoggerMessage(EventId = 29101,
        Level = LogLevel.Information,
        Message = "Aras.Vault.Server successfully loaded SimpleFileUpload plugin. SFUR endpoint name: {SfurEndpointName}. Username who is allowed to request an access token : {UserAllowedToRequestAccessToken}")]
    public static partial void NotifyPluginLoaded(this ILogger logger,
        string sfurEndpointName, string userAllowedToRequestAccessToken);

    [LoggerMessage(EventId = 29102,
        Level = LogLevel.Information,
        Message = "Simple file upload endpoint id {Endpoint}.")]
    public static partial void NotifyConfiguredEndpoint(this ILogger logger, string endpoint);


    /// <summary>
    /// The whole QueryString value is written into the message, so every request parameter appears
    /// in the log.
    /// </summary>
    [LoggerMessage(EventId = 29103,
        Level = LogLevel.Information,
        Message = "Aras.Vault.Server received simple file upload request with parameters {QueryString}.")]
    public static partial void SFURequestReceived(this ILogger logger, QueryString queryString);


    /// <summary>
    /// The only event here logged at Warning rather than Information.
    /// </summary>
    [LoggerMessage(EventId = 29104,
        Level = LogLevel.Warning,
        Message = "Simple file upload response has error : {ErrorMessage}.")]
    public static partial void NotifyResponseError(this ILogger logger, string errorMessage);

    [LoggerMessage(EventId = 29105,
        Level = LogLevel.Information,
        Message = "CWS request data is generated using {SourceOfCwsRequestData}.")]
    public static partial void CwsRequestDataSource(this ILogger logger, string sourceOfCwsRequestData);
}
