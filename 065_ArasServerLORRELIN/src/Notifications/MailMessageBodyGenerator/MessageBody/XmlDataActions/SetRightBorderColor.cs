using System.Collections.Generic;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Задает цвет правой границы элементов в XML-документе.
/// </summary>
/// <param name="InputDoc">Входные данные.</param>
/// <param name="ItemTypeItems">Список элементов.</param>
internal sealed record SetRightBorderColor(System.Xml.XmlDocument InputDoc, Dictionary<string, Item> ItemTypeItems) : IAction;
