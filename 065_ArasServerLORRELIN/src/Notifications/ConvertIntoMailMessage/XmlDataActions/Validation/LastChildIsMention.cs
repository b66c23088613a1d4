/*
 * Wraps a whole XML document, not a single node, in a boolean-returning action.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;

internal sealed record LastChildIsMention(XmlDocument Document) : IAction<bool>;
