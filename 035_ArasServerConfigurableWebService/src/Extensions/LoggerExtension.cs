/*
 * Declares the service's logging calls as partial methods whose bodies the LoggerMessage source
 * generator writes. Each named placeholder in a template binds to the parameter of the same name,
 * and an Exception parameter is attached to the entry rather than printed in the text. Event ids
 * run from 28101 to 28116, one per method, so a new entry needs an unused id.
 */
using System;

using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices.Extensions;

internal static partial class LoggerExtension
{
    [LoggerMessage(
        EventId = 28101,
        Level = LogLevel.Information,
        Message = "CWS request with OData action will be executed using regular flow.")]
    public static partial void InformAboutOdataMethod(this ILogger logger);

    /// <summary>
    /// The messages with ids 28102 to 28104 cover the outcomes for system properties: execution via
    /// DSS, regular flow for lack of the SysOverrides scope, and regular flow when none are
    /// changed.
    /// </summary>
    [LoggerMessage(
        EventId = 28102,
        Level = LogLevel.Information,
        Message = "CWS request modifies system properties and will be executed via DSS.")]
    public static partial void InformThatDssCallRequired(this ILogger logger);

    [LoggerMessage(
        EventId = 28103,
        Level = LogLevel.Warning,
        Message = "CWS request contains system properties. " +
                  "However user does not have SysOverrides scope and is not allowed to modify them. " +
                  "Therefore, request will be executed using regular flow.")]
    public static partial void WarnThatNoPermissionsToChangeSystemProperties(this ILogger logger);

    [LoggerMessage(
        EventId = 28104,
        Level = LogLevel.Information,
        Message = "CWS request does not modify system properties and will be executed using regular flow.")]
    public static partial void InformThatNoSystemPropertiesChanged(this ILogger logger);

    /// <summary>
    /// Only methodName fills the template; the exception travels with the entry, so the message
    /// text stays fixed.
    /// </summary>
    [LoggerMessage(
        EventId = 28105,
        Level = LogLevel.Error,
        Message = "An error occured during executing {MethodName} method.")]
    public static partial void LogExecutionError(this ILogger logger, string methodName, Exception e);

    [LoggerMessage(
        EventId = 28106,
        Level = LogLevel.Warning,
        Message = "An error occured during parsing BatchRequest.")]
    public static partial void WarnBatchRequestParsingException(this ILogger logger, Exception e);

    /// <summary>
    /// The template is just the caller's text, so the event id is what tells these entries apart
    /// from free-form messages elsewhere.
    /// </summary>
    [LoggerMessage(
        EventId = 28107,
        Level = LogLevel.Information,
        Message = "{Message}")]
    public static partial void InformMessage(this ILogger logger, string message, Exception e);

    /// <summary>
    /// Internal, unlike the public methods above, so it can be called only within this assembly.
    /// </summary>
    [LoggerMessage(
        EventId = 28108,
        Level = LogLevel.Warning,
        Message = "An unhandled general exception was caught")]
    internal static partial void GeneralUnhandledException(this ILogger logger, Exception exception);

    [LoggerMessage(
        EventId = 28109,
        Level = LogLevel.Information,
        Message = "Action: {ActionDescription}")]
    internal static partial void LogActionExecution(this ILogger logger, string actionDescription);

    /// <summary>
    /// Both values are written as given; nothing here shortens or formats the action data.
    /// </summary>
    [LoggerMessage(
        EventId = 28110,
        Level = LogLevel.Information,
        Message = "Action: {ActionDescription}, Data: {ActionData}")]
    internal static partial void LogActionExecutionWithData(
        this ILogger logger,
        string actionDescription,
        string actionData);

    /// <summary>
    /// The initialization messages wrap each value in quotes so an empty or whitespace value stays
    /// visible in the log.
    /// </summary>
    [LoggerMessage(
        EventId = 28111,
        Level = LogLevel.Information,
        Message = "ID property initialized with value \"{Id}\"")]
    internal static partial void LogInitializeId(this ILogger logger, string id);

    [LoggerMessage(
        EventId = 28112,
        Level = LogLevel.Information,
        Message = "CONFIG_ID property initialized with value \"{ConfigId}\"")]
    internal static partial void LogInitializeConfigId(this ILogger logger, string configId);

    [LoggerMessage(
        EventId = 28113,
        Level = LogLevel.Information,
        Message = "ID and CONFIG_ID properties initialized with value \"{Id}\"")]
    internal static partial void LogInitializeIdAndConfigId(this ILogger logger, string id);

    [LoggerMessage(
        EventId = 28114,
        Level = LogLevel.Information,
        Message = "GENERATION property initialized with value \"{Generation}\"")]
    internal static partial void LogInitializeGeneration(this ILogger logger, string generation);

    [LoggerMessage(
        EventId = 28115,
        Level = LogLevel.Information,
        Message = "MAJOR_REV property initialized with value \"{MajorRev}\"")]
    internal static partial void LogInitializeMajorRev(this ILogger logger, string majorRev);

    /// <summary>
    /// As in the other templates, {State} and {CurrentState} bind to the state and currentState
    /// parameters by name in any casing.
    /// </summary>
    [LoggerMessage(
        EventId = 28116,
        Level = LogLevel.Information,
        Message = "STATE and CURRENT_STATE properties initialized with values \"{State}\" and \"{CurrentState}\" correspondingly")]
    internal static partial void LogInitializeStates(this ILogger logger, string state, string currentState);
}
