/*
 * Mediator action record that pairs an input XML document with an output XML document.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record CreateLORRELINEmailDigestNotificationTaskAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
