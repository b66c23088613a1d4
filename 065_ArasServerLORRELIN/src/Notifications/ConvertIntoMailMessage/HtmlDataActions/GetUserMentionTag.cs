/*
 * Mediator action that holds a user label, answered by a string.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;

internal sealed record GetUserMentionTag(string UserLabel) : IAction<string>;
