/*
 * Pairs an XmlDocument with a string value as an IAction with no result.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record AppendTextNode(XmlDocument Document, string Value) : IAction;
