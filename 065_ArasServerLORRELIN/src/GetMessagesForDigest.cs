/*
 * Mediator action that carries a target user and an Innovator instance, and whose declared result
 * may be null.
 */
using Aras.Mediator;
using Aras.IOM;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetMessagesForDigest(TargetUser NotificationUser, Innovator Innovator) : IAction<XmlDocument?>;
