/*
 * Carries only an XmlDocument as an IAction whose result is an XmlElement.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record CreateTextElement(XmlDocument Document) : IAction<XmlElement>;
