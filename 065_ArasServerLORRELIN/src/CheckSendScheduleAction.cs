/*
 * Immutable action message that pairs an input XML document with an output XML document.
 */
using Aras.Server.Core.Abstractions;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN
{
  internal sealed record CheckSendScheduleAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
