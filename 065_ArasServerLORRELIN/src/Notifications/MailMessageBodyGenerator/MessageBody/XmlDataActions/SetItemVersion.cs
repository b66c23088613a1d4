using System.Collections.Generic;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Обновляет данные о версии документа в XML-документе с полученными данными.
/// </summary>
/// <param name="InputDoc">Входные данные.</param>
/// <param name="ItemTypeItems">Список всех документов.</param>
internal sealed record SetItemVersion(System.Xml.XmlDocument InputDoc, Dictionary<string, Item> ItemTypeItems) : IAction;
