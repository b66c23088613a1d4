/*
 * Immutable mediator message that carries a user element, a message element and a boolean flag,
 * and is typed by IAction to produce an XmlDocument.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

internal sealed record UpdateSecureMessageFlaggedByIds(XmlElement UserItem, XmlElement MessageItem, bool Flag) : IAction<XmlDocument>;
