/*
 * Mediator action record whose only field is a single input XML document.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record CreateSendEmailDigestAction(XmlDocument InDom) : IAction;
