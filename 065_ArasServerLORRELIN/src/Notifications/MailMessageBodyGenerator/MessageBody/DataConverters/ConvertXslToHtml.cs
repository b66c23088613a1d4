using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.DataConverters;

/// <summary>
/// Конвертирует из XML-дерева в строку HTML-документ.
/// </summary>
/// <param name="InputDoc">Входные данные.</param>
internal sealed record ConvertXslToHtml(System.Xml.XmlDocument InputDoc) : IAction<string>;
