/*
 * Action message carrying user and message elements, which yields an XmlDocument.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.SecureMessage;

internal sealed record ExecuteDisableSecureMessage(XmlElement UserItem, XmlElement MessageItem) : IAction<XmlDocument>;
