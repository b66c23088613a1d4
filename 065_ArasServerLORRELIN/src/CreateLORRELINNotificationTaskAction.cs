/*
 * Immutable record implementing the non-generic IAction that pairs an input XmlDocument with an
 * output XmlDocument.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record CreateLORRELINNotificationTaskAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
