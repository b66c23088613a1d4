/*
 * Packs lines and a line-length limit into a string-returning action.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;

internal sealed record GetMailMessageHtml(List<string> Lines, int MaxLineLength) : IAction<string>;
