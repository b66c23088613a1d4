using System.Collections;
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody;

/// <summary>
/// LorrelinMessages is non-generic, so its elements arrive as object and must be cast.
/// </summary>
internal sealed record GenerateMessageBody(string NotificationDescription, IEnumerable LorrelinMessages, IEnumerable<string> ItemTypeIds) : IAction<string>;
