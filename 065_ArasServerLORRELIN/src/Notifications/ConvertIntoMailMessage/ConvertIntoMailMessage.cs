/*
 * Wraps a source message string as an IAction whose result is a string.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage;

internal sealed record ConvertIntoMailMessage(string SourceMessage) : IAction<string>;
