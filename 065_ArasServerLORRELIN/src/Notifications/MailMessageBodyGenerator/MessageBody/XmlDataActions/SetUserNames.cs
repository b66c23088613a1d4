using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Задает в XML-дереве имена пользователей.
/// </summary>
/// <param name="InputDoc">Входные данные.</param>
internal sealed record SetUserNames(XmlNode InputDoc) : IAction;
