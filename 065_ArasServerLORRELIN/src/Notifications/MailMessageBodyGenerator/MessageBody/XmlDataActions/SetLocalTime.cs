using System.Collections;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Обновляет дату создания сообщения в xml-документе с учетом временной зоны.
/// </summary>
/// <param name="MessageCreatedOnNodes">Список узлов, содержащих дату создания сообщения.</param>
internal sealed record SetLocalTime(IEnumerable MessageCreatedOnNodes) : IAction;
