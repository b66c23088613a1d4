/*
 * Wraps a single XML node in an action returning a boolean.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;

internal sealed record IsTextNode(XmlNode Node) : IAction<bool>;
