/*
 * Holds a source message with start and end mention tags as an IAction whose result is a string.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record EscapeUserMentions(
    string SourceMessage,
    string StartMentionTag,
    string EndMentionTag) : IAction<string>;
