using System.Collections.Generic;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Обновляет ссылки на элементы в XML-документе.
/// </summary>
/// <param name="InputDoc">Входные данные.</param>
/// <param name="ItemTypeItems">Список элементов.</param>
internal sealed record SetLinkToItem(System.Xml.XmlDocument InputDoc, Dictionary<string, Item> ItemTypeItems) : IAction;
