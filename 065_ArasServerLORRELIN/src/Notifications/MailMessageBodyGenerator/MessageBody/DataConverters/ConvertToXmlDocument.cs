using System.Collections;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.DataConverters;

/// <summary>
/// Формирует xml-документ по данным полученного списка потоков событий.
/// </summary>
/// <param name="NodeList">Список потоков событий.</param>
internal sealed record ConvertToXmlDocument(IEnumerable NodeList) : IAction<System.Xml.XmlDocument>;
