/*
 * Wraps one XML node in a boolean-returning action, shaped like IsTextNode.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;

internal sealed record IsUserMentionNode(XmlNode Node) : IAction<bool>;
